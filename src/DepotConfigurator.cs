/*
 * Shows or hides depot parts according to whether they are owned, and controls the depot sound
 * sources. A target volume is stored by SetSoundVolume, and Update moves the applied volume toward
 * it a little each frame.
 */
using UnityEngine;

public class DepotConfigurator : MonoBehaviour {

	public AudioSource[] DepotAudios;
	
	private float _sfxvolume;
	/// <summary>
	/// Volume currently applied to the sources. Update moves it toward _sfxvolume by Time.deltaTime
	/// per frame, which is one volume unit per second.
	/// </summary>
	private float _sfxcurvolume;
	
	public void SetProperties(DepotProperties[] props)
	{
		foreach(DepotProperties prop in props)
		{
			if(prop.ObjectName != null && prop.ObjectName.Length > 0)
			{
				foreach(string n in prop.ObjectName)
				{
					// Each named child is searched for under this transform, and its active state
					// follows the part's Owned value.
					Transform t = SSTools.FindChildTransform(n, transform, true);
					t.gameObject.SetActive(prop.Owned);
				}
			}
		}
	}
	
	public void SetSoundVolume(float vol)
	{
		_sfxvolume = vol;
	}
	
	public void PlayAudio(bool play)
	{
		foreach(AudioSource source in DepotAudios)
		{
			if(play) source.Play();
			else source.Stop();
		}
	}
	
	void Update()
	{	
		// update SFX volume
		if(_sfxcurvolume != _sfxvolume)
		{
			if(_sfxcurvolume < _sfxvolume)
			{
				_sfxcurvolume += Time.deltaTime;
				// Clamp so the ramp stops exactly on the target: current 0.9, target 1 and a 0.2 s
				// frame give 1.1, which is cut back to 1.
				if(_sfxcurvolume > _sfxvolume) _sfxcurvolume = _sfxvolume;
				ApplyVolume(_sfxcurvolume);
			}
			else
			{
				_sfxcurvolume -= Time.deltaTime;
				if(_sfxcurvolume < _sfxvolume) _sfxcurvolume = _sfxvolume;
				ApplyVolume(_sfxcurvolume);
			}
		}
	}
	
	void ApplyVolume(float vol)
	{
		foreach(AudioSource source in DepotAudios)
		{
			// Sources play at half the applied level, so an applied 0.8 becomes 0.4.
			source.volume = vol / 2;
		}   
	}
}
