/*
 * On an NGUI click, opens the link in this object's label at the last touch position, if there is
 * one.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Open URL On Click")]
public class OpenURLOnClick : MonoBehaviour
{
	void OnClick ()
	{
    UILabel label = GetComponent<UILabel>();

    if (label != null) {
      string url = label.GetUrlAtPosition(UICamera.lastWorldPosition);
      if (!string.IsNullOrEmpty(url)) {
        Application.OpenURL(url);
      }
    }
	}
}
