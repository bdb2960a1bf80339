// Stand-in for the third-party camera path animator: moves an object along a chain of path points.
using UnityEngine;

/// <summary>
/// Moves animationObject (this transform when unset) from point to point, blending position and
/// rotation; each segment runs at pathSpeed units per second, or at the speed of a CameraPathSpeed
/// point where the segment starts.
/// </summary>
public class CameraPathAnimator : MonoBehaviour
{
	public Transform animationObject;
	public CameraPathPoint[] points = new CameraPathPoint[0];
	public float pathSpeed = 10f;

	float _time;
	// 1 forward, -1 reverse, 0 stopped.
	int _direction;

	public float animationDuration
	{
		get
		{
			float total = 0f;
			for (int i = 0; i + 1 < points.Length; i++)
			{
				total += SegmentDuration(i);
			}
			return total;
		}
	}

	/// <summary>
	/// Plays toward the end from where the animation stands, or from the start when already there.
	/// </summary>
	public void PlayForward()
	{
		if (_time >= animationDuration)
		{
			_time = 0f;
		}
		_direction = 1;
		Apply();
	}

	public void PlayReverse()
	{
		if (_time <= 0f)
		{
			_time = animationDuration;
		}
		_direction = -1;
		Apply();
	}

	/// <summary>
	/// Jumps to a fraction (0 to 1) of the path's duration.
	/// </summary>
	public void Seek(float value)
	{
		_time = Mathf.Clamp01(value) * animationDuration;
		Apply();
	}

	void Update()
	{
		if (_direction == 0)
		{
			return;
		}
		float duration = animationDuration;
		_time = Mathf.Clamp(_time + _direction * Time.deltaTime, 0f, duration);
		Apply();
		if ((_direction > 0 && _time >= duration) || (_direction < 0 && _time <= 0f))
		{
			_direction = 0;
		}
	}

	float SegmentDuration(int i)
	{
		CameraPathSpeed s = points[i] as CameraPathSpeed;
		float speed = s != null ? s.speed : pathSpeed;
		return Vector3.Distance(points[i].transform.position, points[i + 1].transform.position) / Mathf.Max(speed, 0.0000001f);
	}

	void Apply()
	{
		if (points.Length == 0)
		{
			return;
		}
		Transform target = animationObject ? animationObject : transform;
		float t = _time;
		for (int i = 0; i + 1 < points.Length; i++)
		{
			float d = SegmentDuration(i);
			if (t <= d)
			{
				float k = d > 0f ? t / d : 1f;
				Transform a = points[i].transform;
				Transform b = points[i + 1].transform;
				target.position = Vector3.Lerp(a.position, b.position, k);
				target.rotation = Quaternion.Slerp(a.rotation, b.rotation, k);
				return;
			}
			t -= d;
		}
		Transform last = points[points.Length - 1].transform;
		target.position = last.position;
		target.rotation = last.rotation;
	}
}
