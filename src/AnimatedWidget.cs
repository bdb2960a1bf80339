/*
 * Each LateUpdate, also in edit mode, rounds the float width and height and applies them to a
 * UIWidget if one is present.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimatedWidget : MonoBehaviour
{
	public float width = 1f;
	public float height = 1f;

	UIWidget mWidget;

	void OnEnable () { mWidget = GetComponent<UIWidget>(); LateUpdate(); }

	void LateUpdate ()
	{
		if (mWidget != null)
		{
			// Rounding turns fractional sizes into whole widget sizes; for example, 10.6 becomes
			// 11.
			mWidget.width = Mathf.RoundToInt(this.width);
			mWidget.height = Mathf.RoundToInt(this.height);
		}
	}
}
