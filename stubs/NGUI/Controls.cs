// Stand-in for the NGUI toolkit: buttons, toggles, progress bars, sliders, popup lists and the colour picker.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	/// <summary>
	/// The button whose onClick list is running.
	/// </summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] bool _isEnabled = true;
	Color _defaultColor = Color.white;
	bool _defaultColorRead;

	public bool isEnabled
	{
		get { return enabled && _isEnabled; }
		set
		{
			if (_isEnabled == value)
				return;
			ReadDefaultColor();
			_isEnabled = value;
			UpdateColor(true);
		}
	}

	/// <summary>
	/// The colour of the enabled button; until set, the colour its widget had when first seen.
	/// </summary>
	public Color defaultColor
	{
		get
		{
			ReadDefaultColor();
			return _defaultColor;
		}
		set
		{
			_defaultColor = value;
			_defaultColorRead = true;
			if (isEnabled)
				UpdateColor(true);
		}
	}

	void ReadDefaultColor()
	{
		if (_defaultColorRead)
			return;
		UIWidget w = GetComponent<UIWidget>();
		if (w != null)
		{
			_defaultColor = w.color;
			_defaultColorRead = true;
		}
	}

	protected virtual void Awake() { ReadDefaultColor(); }

	public string normalSprite
	{
		set
		{
			UISprite sprite = GetComponent<UISprite>();
			if (sprite != null)
				sprite.spriteName = value;
		}
	}

	// Colours change at once: there is nothing drawn to fade. A disabled button is grey.
	public void UpdateColor(bool instant)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null)
			w.color = isEnabled ? defaultColor : Color.grey;
	}

	protected virtual void OnClick()
	{
		if (!isEnabled)
			return;
		EventDelegate.Execute(onClick, ref current, this);
	}
}

public class UIToggle : MonoBehaviour
{
	static readonly List<UIToggle> _active = new List<UIToggle>();

	/// <summary>
	/// The toggle whose onChange list is running.
	/// </summary>
	public static UIToggle current;

	// Toggles sharing a non-zero group are exclusive.
	public int group = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] bool _value;

	public bool value
	{
		get { return _value; }
		set
		{
			if (value == _value)
				return;
			// The last checked toggle of a group stays on.
			if (!value && group != 0)
				return;
			if (value && group != 0)
			{
				foreach (UIToggle other in _active.ToArray())
					if (other != null && other != this && other.group == group && other._value)
						other.Apply(false);
			}
			Apply(value);
		}
	}

	void Apply(bool state)
	{
		_value = state;
		EventDelegate.Execute(onChange, ref current, this);
	}

	protected virtual void OnEnable() { _active.Add(this); }

	protected virtual void OnDisable() { _active.Remove(this); }

	protected virtual void OnClick()
	{
		if (enabled)
			value = !value;
	}
}

public class UIProgressBar : MonoBehaviour
{
	/// <summary>
	/// The bar whose onChange list is running; a value set from inside that list notifies nobody.
	/// </summary>
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] float _value = 1f;

	public float value
	{
		get { return _value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == _value)
				return;
			_value = v;
			if (current == null)
				EventDelegate.Execute(onChange, ref current, this);
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIPopupList : MonoBehaviour
{
	/// <summary>
	/// The list whose onChange list is running.
	/// </summary>
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string _selection;

	public string value
	{
		get { return _selection; }
		set
		{
			if (value == _selection)
				return;
			_selection = value;
			EventDelegate.Execute(onChange, ref current, this);
		}
	}

	public void Clear()
	{
		items.Clear();
	}
}

public class UIColorPicker : MonoBehaviour
{
	/// <summary>
	/// The picker whose colour is being picked.
	/// </summary>
	public static UIColorPicker current;

	public Color value = Color.white;
}
