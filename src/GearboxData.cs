using UnityEngine;

/// <summary>
/// Gearbox data asset. Gears is the full ratio table: reverse (negative), neutral (0), then the
/// forward gears, so a box has Gears.Length - 2 forward gears.
/// </summary>
public class GearboxData : ScriptableObject
{
	public float[] Gears = new float[0];
	public float FinalDrive;
	public float ShiftTime;
}
