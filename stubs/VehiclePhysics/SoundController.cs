// Stand-in for the vehicle physics package: the car's sound controller, holding the beacons it sounds with.
using UnityEngine;

public class SoundController : MonoBehaviour
{
	public AlarmBeacons alarm;
}
