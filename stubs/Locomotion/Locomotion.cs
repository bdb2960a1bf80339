// Stand-in for the animation sample's locomotion helper: feeds speed and heading to an Animator.
using UnityEngine;

/// <summary>
/// Drives the Animator float parameters "Speed" and "Direction" toward the given speed and heading
/// (degrees, positive to the right), smoothed over a short damping time.
/// </summary>
public class Locomotion
{
	const float SpeedDampTime = 0.1f;
	const float DirectionDampTime = 0.25f;

	Animator _animator;
	float _speed;
	float _direction;

	public Locomotion(Animator animator)
	{
		_animator = animator;
	}

	public void Do(float speed, float direction)
	{
		if (!_animator)
		{
			return;
		}
		_speed = Damp(_speed, speed, SpeedDampTime);
		_direction = Damp(_direction, direction, DirectionDampTime);
		_animator.SetFloat("Speed", _speed);
		_animator.SetFloat("Direction", _direction);
	}

	static float Damp(float current, float target, float dampTime)
	{
		return Mathf.Lerp(current, target, Mathf.Clamp01(Time.deltaTime / dampTime));
	}
}
