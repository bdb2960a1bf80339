// Stand-in for the vehicle physics package: turns the cab's steering wheel with the driver's steering.
using UnityEngine;

public class SteeringWheel : MonoBehaviour
{
	public CarController carController;
	public float maxRotation = 450f;

	private Quaternion _rest;

	void Awake()
	{
		_rest = transform.localRotation;
	}

	void Update()
	{
		if (carController != null)
			transform.localRotation = _rest * Quaternion.AngleAxis(-carController.steerInput * maxRotation, Vector3.forward);
	}
}
