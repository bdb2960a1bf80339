using UnityEngine;

/// <summary>
/// One point of an engine torque curve: torque in Nm at an engine speed in rpm.
/// </summary>
[System.Serializable]
public class TorqueCurveData
{
	public float rpm;
	public float torque;

	/// <summary>
	/// Linear between the points (sorted by rpm); outside the curve the end values hold. An empty
	/// curve gives 0.
	/// </summary>
	public static float Interpolate(TorqueCurveData[] curve, float rpm)
	{
		if (curve == null || curve.Length == 0)
			return 0;
		if (rpm <= curve[0].rpm)
			return curve[0].torque;

		for (int i = 1; i < curve.Length; i++)
		{
			if (rpm <= curve[i].rpm)
			{
				TorqueCurveData a = curve[i - 1];
				TorqueCurveData b = curve[i];
				return Mathf.Lerp(a.torque, b.torque, (rpm - a.rpm) / (b.rpm - a.rpm));
			}
		}
		return curve[curve.Length - 1].torque;
	}
}
