// Stand-in for the vehicle physics package: the wheels of one axle and its suspension settings.
using UnityEngine;

[System.Serializable]
public class Axle
{
	public Wheel[] wheels = new Wheel[0];
	public float suspensionTravel = 0.2f;
	public float suspensionRate;
}
