// Stand-in for the vehicle physics package: a fuel tank the drivetrain drains while the engine runs.
using UnityEngine;

public class FuelTank : MonoBehaviour
{
	public float tankCapacity = 100f;
	public float currentFuel = 100f;
	// Litres used since the game last reset it.
	public float FuelConsumed;
}
