using UnityEngine;

/// <summary>
/// Driving input from a connected gamepad: "Vertical" forward is throttle and back is brake,
/// "Horizontal" steers.
/// </summary>
public class GamepadPlayerInput : PlayerInput
{
	public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput)
	{
		float v = Input.GetAxis("Vertical");
		throttleInput = Mathf.Clamp01(v);
		brakeInput = Mathf.Clamp01(-v);
		steerInput = Mathf.Clamp(Input.GetAxis("Horizontal"), -1f, 1f);
		handbrakeInput = 0;
	}
}
