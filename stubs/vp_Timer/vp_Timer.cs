// Stand-in for the third-party timer utility: delayed and repeating callbacks on scaled game time.
using UnityEngine;

/// <summary>
/// One pending timer; each lives as a component on a hidden host object that survives scene loads.
/// A timer that has run its iterations or was cancelled is destroyed, so it then tests false.
/// </summary>
public class vp_Timer : MonoBehaviour
{
	public delegate void Callback();
	public delegate void ArgCallback(object arg);

	static GameObject _host;

	Callback _callback;
	ArgCallback _argCallback;
	object _arg;
	// Firings left; the one at 1 is the last, 0 or less repeats until cancelled.
	int _iterations;
	float _interval;
	float _left;
	bool _done;

	/// <summary>
	/// Calls callback after delay seconds, iterations times, interval seconds apart (the delay when
	/// interval is negative).
	/// </summary>
	public static vp_Timer In(float delay, Callback callback, int iterations = 1, float interval = -1f)
	{
		vp_Timer t = Create(delay, iterations, interval);
		t._callback = callback;
		return t;
	}

	public static vp_Timer In(float delay, ArgCallback callback, object arg, int iterations = 1, float interval = -1f)
	{
		vp_Timer t = Create(delay, iterations, interval);
		t._argCallback = callback;
		t._arg = arg;
		return t;
	}

	static vp_Timer Create(float delay, int iterations, float interval)
	{
		if (!_host)
		{
			_host = new GameObject("Timers");
			_host.hideFlags = HideFlags.HideInHierarchy;
			DontDestroyOnLoad(_host);
		}
		vp_Timer t = _host.AddComponent<vp_Timer>();
		t._left = delay;
		t._iterations = iterations;
		t._interval = interval < 0f ? delay : interval;
		return t;
	}

	public void Cancel()
	{
		if (_done)
		{
			return;
		}
		_done = true;
		Destroy(this);
	}

	void Update()
	{
		if (_done)
		{
			return;
		}
		_left -= Time.deltaTime;
		if (_left > 0f)
		{
			return;
		}
		if (_iterations == 1)
		{
			Cancel();
		}
		else
		{
			_iterations--;
			_left += _interval;
		}
		if (_callback != null)
		{
			_callback();
		}
		else if (_argCallback != null)
		{
			_argCallback(_arg);
		}
	}
}
