// Stand-in for the NGUI toolkit: tweens that run over time in the frame loop and report when they finish.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, PingPong }

	public Style style = Style.Once;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float _factor;
	bool _forward = true;
	bool _started;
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
		// The frame that (re)starts the tween only applies the current factor.
		float delta = _started ? RealTime.deltaTime : 0f;
		_started = true;

		float step = duration > 0f ? delta / duration : 1f;
		_factor += _forward ? step : -step;

		if (style == Style.PingPong && (_factor > 1f || _factor < 0f))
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
	/// Runs onFinished. Entries stay for the next run unless removed meanwhile;
	/// entries set from inside the list are kept as well.
	/// </summary>
	void Finish()
	{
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

	// Fades the first widget or panel on this object or below it.
	public float value
	{
		set
		{
			if (_rect == null)
				_rect = GetComponentInChildren<UIRect>(true);
			if (_rect != null)
				_rect.alpha = value;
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

	public Color value
	{
		set
		{
			if (_widget == null)
				_widget = GetComponentInChildren<UIWidget>(true);
			if (_widget != null)
				_widget.color = value;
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
