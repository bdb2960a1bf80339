using UnityEngine;

/// <summary>
/// Time values that ignore Time.timeScale, so UI keeps running while the game is paused.
/// </summary>
public class RealTime : MonoBehaviour
{
	// Property:
	/// <summary>
	/// Real time after Unity game started, it won't be affected by the changes to Time.timescale
	/// </summary>
	public static float time
	{
			get { return Time.unscaledTime; } //for Unity5 use unscaled timers
	}

	/// <summary>
	/// Amount of seconds passed for single frame, not affected by Time.timescale
	/// </summary>
	public static float deltaTime
	{
			get { return Time.unscaledDeltaTime; } //for Unity5 use unscaled timers
	}	
}
