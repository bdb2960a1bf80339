// Stand-in for the vehicle physics package: the car's environment settings.
using UnityEngine;

public class CarDynamics : MonoBehaviour
{
	public float airDensity = 1.2f;
}
