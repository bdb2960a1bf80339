using UnityEngine;

public class CameraPathSpeed : CameraPathPoint
{
	/// <summary>
	/// Write through speed to keep the value above zero; direct writes skip that clamp.
	/// </summary>
	public float _speed = 1.0f;

	public float speed
	{
		get
		{
			return _speed;
		}
		set
		{
			// Apply hard limit (avoids unexpected situations later)
			_speed = Mathf.Max( value, 0.0000001f );
		}
	}
}
