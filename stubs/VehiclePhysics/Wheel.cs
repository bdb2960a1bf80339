// Stand-in for the vehicle physics package: one wheel of the car, with its visual model and grip state.
using UnityEngine;

public class Wheel : MonoBehaviour
{
	public Transform model;
	public float suspensionRate;
	public float lateralSlip;
	public float gripSlip;
	public float gripVelo;
}
