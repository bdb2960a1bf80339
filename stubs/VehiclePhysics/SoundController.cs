// Stand-in for the vehicle physics package: the car's sounds (gear grind, siren while the beacons run).
using UnityEngine;

public class SoundController : MonoBehaviour
{
	public AudioSource grindAudio;
	public AudioSource sirenAudio;
	public AlarmBeacons alarm;

	private Drivetrain _drivetrain;

	void Awake()
	{
		_drivetrain = GetComponent<Drivetrain>();
	}

	void Update()
	{
		if (_drivetrain != null && _drivetrain.grindGears)
		{
			_drivetrain.grindGears = false;
			if (grindAudio)
				grindAudio.Play();
		}

		if (sirenAudio)
		{
			bool on = alarm != null && alarm.IsActive;
			if (on && !sirenAudio.isPlaying)
			{
				sirenAudio.loop = true;
				sirenAudio.Play();
			}
			else if (!on && sirenAudio.isPlaying)
			{
				sirenAudio.Stop();
			}
		}
	}
}
