// Stand-in for the NGUI toolkit: tweens that run over time in the frame loop and report when they finish.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }

	/// <summary>
	/// The tween whose onFinished list is running.
	/// </summary>
	public static UITweener current;

	public Style style = Style.Once;
	public float delay = 0f;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float _factor;
	bool _forward = true;
	bool _started;
	float _wait;
	List<EventDelegate> _finishing;

	/// <summary>
	/// Progress from 0 (from) to 1 (to).
	/// </summary>
	public float tweenFactor
	{
		get { return _factor; }
		set { _factor = Mathf.Clamp01(value); }
	}

	protected virtual void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		// The frame that (re)starts the tween only applies the current factor.
		if (!_started)
		{
			_started = true;
			_wait = delay;
			delta = 0f;
		}
		if (_wait > 0f)
		{
			_wait -= delta;
			if (_wait > 0f)
				return;
			delta = -_wait;
			_wait = 0f;
		}

		float step = duration > 0f ? delta / duration : 1f;
		_factor += _forward ? step : -step;

		if (style == Style.Loop && (_factor > 1f || _factor < 0f))
			_factor -= Mathf.Floor(_factor);
		else if (style == Style.PingPong && (_factor > 1f || _factor < 0f))
		{
			// Bounce off the end that was passed and head the other way.
			_factor = _factor > 1f ? 2f - _factor : -_factor;
			_factor = Mathf.Clamp01(_factor);
			_forward = !_forward;
		}

		if (style == Style.Once && (duration <= 0f || _factor > 1f || _factor < 0f))
		{
			_factor = Mathf.Clamp01(_factor);
			Sample(_factor, true);
			enabled = false;
			Finish();
		}
		else
			Sample(_factor, false);
	}

	/// <summary>
	/// Runs onFinished with current set. Entries stay for the next run unless removed meanwhile;
	/// entries set from inside the list are kept as well.
	/// </summary>
	void Finish()
	{
		UITweener before = current;
		current = this;
		_finishing = onFinished;
		onFinished = new List<EventDelegate>();
		try
		{
			EventDelegate.Execute(_finishing);
			foreach (EventDelegate del in _finishing)
				EventDelegate.Add(onFinished, del);
		}
		finally
		{
			_finishing = null;
			current = before;
		}
	}

	public void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play(bool forward)
	{
		_forward = forward;
		if (!enabled)
		{
			enabled = true;
			_started = false;
		}
		Update();
	}

	public void PlayForward() { Play(true); }

	public void PlayReverse() { Play(false); }

	public void ResetToBeginning()
	{
		_started = false;
		_factor = _forward ? 0f : 1f;
		Sample(_factor, false);
	}

	public void SetOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Set(onFinished, new EventDelegate(del));
	}

	public void SetOnFinished(EventDelegate del)
	{
		EventDelegate.Set(onFinished, del);
	}

	public void RemoveOnFinished(EventDelegate del)
	{
		onFinished.Remove(del);
		if (_finishing != null)
			_finishing.Remove(del);
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect _rect;
	Material _material;

	// Fades a widget or panel on this object, else a renderer's material, else a widget below.
	void FindTarget()
	{
		_rect = GetComponent<UIRect>();
		if (_rect != null)
			return;
		Renderer ren = GetComponent<Renderer>();
		if (ren != null)
			_material = ren.material;
		if (_material == null)
			_rect = GetComponentInChildren<UIRect>();
	}

	public float value
	{
		get
		{
			if (_rect == null && _material == null)
				FindTarget();
			if (_rect != null)
				return _rect.alpha;
			return _material != null ? _material.color.a : 1f;
		}
		set
		{
			if (_rect == null && _material == null)
				FindTarget();
			if (_rect != null)
				_rect.alpha = value;
			else if (_material != null)
			{
				Color c = _material.color;
				c.a = value;
				_material.color = c;
			}
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget _widget;
	Material _material;

	void FindTarget()
	{
		_widget = GetComponent<UIWidget>();
		if (_widget != null)
			return;
		Renderer ren = GetComponent<Renderer>();
		if (ren != null)
			_material = ren.material;
		if (_material == null)
			_widget = GetComponentInChildren<UIWidget>();
	}

	public Color value
	{
		get
		{
			if (_widget == null && _material == null)
				FindTarget();
			if (_widget != null)
				return _widget.color;
			return _material != null ? _material.color : Color.white;
		}
		set
		{
			if (_widget == null && _material == null)
				FindTarget();
			if (_widget != null)
				_widget.color = value;
			else if (_material != null)
				_material.color = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	public void SetStartToCurrentValue() { from = value; }

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Vector3.Lerp(from, to, factor);
	}
}

public class TweenRotation : UITweener
{
	// Euler angles, interpolated per axis so turns past 180 degrees keep their direction.
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor));
	}
}

public class TweenTransform : UITweener
{
	public Transform from;
	public Transform to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (from == null || to == null)
			return;
		transform.position = Vector3.Lerp(from.position, to.position, factor);
		transform.rotation = Quaternion.Slerp(from.rotation, to.rotation, factor);
		transform.localScale = Vector3.Lerp(from.localScale, to.localScale, factor);
	}
}

public class TweenVolume : UITweener
{
	public float from = 1f;
	public float to = 1f;

	AudioSource _source;

	public AudioSource audioSource
	{
		get
		{
			if (_source == null)
				_source = GetComponent<AudioSource>();
			return _source;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (audioSource != null)
			audioSource.volume = Mathf.Lerp(from, to, factor);
	}
}
