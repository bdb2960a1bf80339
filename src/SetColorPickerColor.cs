using UnityEngine;

/// <summary>
/// Simple example script of how the UIColorPicker can be used to pick a color and assign it to a widget's color.
/// </summary>

[RequireComponent(typeof(UIWidget))]
public class SetColorPickerColor : MonoBehaviour
{
    [System.NonSerialized] private UIWidget mWidget;

    /// <summary>
    /// Assign the specified color to the widget.
    /// </summary>
	public void SetToCurrent()
	{
		// The widget is fetched lazily, and RequireComponent guarantees one exists.
		if (mWidget == null) mWidget = GetComponent<UIWidget>();
        // Does nothing when no picker is currently active.
        if (UIColorPicker.current != null) mWidget.color = UIColorPicker.current.value;
    }
}
