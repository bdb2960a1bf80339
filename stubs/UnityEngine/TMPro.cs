// Stand-in for TextMesh Pro: the text component as plain state; nothing is drawn.
using UnityEngine;

namespace TMPro
{
	public class TMP_Text : MonoBehaviour
	{
		public string text { get; set; } = "";
	}
}
