using UnityEngine;

/// <summary>
/// Engine data asset. On a vehicle it is the base engine; on an upgrade the values are added to
/// the base (torque at the base curve's rpm points, fuel consumption in litres per 100 km).
/// </summary>
public class EngineData : ScriptableObject
{
	public TorqueCurveData[] TorqueCurve;
	public float FuelConsumption;

	public float GetTorqueAtRpm(float rpm)
	{
		return TorqueCurveData.Interpolate(TorqueCurve, rpm);
	}

	/// <summary>
	/// Highest power over the curve points in HP (torque in Nm times rpm / 7121) and its rpm.
	/// </summary>
	public static void GetMaxPower(TorqueCurveData[] curve, out int power, out int rpm)
	{
		power = 0;
		rpm = 0;
		float best = float.MinValue;
		if (curve == null)
			return;

		foreach (TorqueCurveData p in curve)
		{
			float hp = p.torque * p.rpm / 7121f;
			if (hp > best)
			{
				best = hp;
				power = Mathf.RoundToInt(hp);
				rpm = Mathf.RoundToInt(p.rpm);
			}
		}
	}

	public static void GetMaxTorque(TorqueCurveData[] curve, out int torque, out int rpm)
	{
		torque = 0;
		rpm = 0;
		float best = float.MinValue;
		if (curve == null)
			return;

		foreach (TorqueCurveData p in curve)
		{
			if (p.torque > best)
			{
				best = p.torque;
				torque = Mathf.RoundToInt(p.torque);
				rpm = Mathf.RoundToInt(p.rpm);
			}
		}
	}
}
