/*
 * Flashes a blue and red beacon pair in alternation. Initialize sets both materials' _Intensity
 * and both lights to InitialIntensity, then switches the lights off. Activate toggles the effect
 * and restores the resting values when it is turned off. While active, Update ramps a shared value
 * up by 5 per second to one above the start, holds for 0.2 s, ramps back down to the start, holds
 * for 0.2 s, and repeats. Blue follows the value and red follows its complement.
 */
using UnityEngine;

public class AlarmBeacons : MonoBehaviour
{
    public float InitialIntensity = 0.01f;
    public Material BlueBeacon;
    public Material RedBeacon;
    public Light BlueLight;
    public Light RedLight;

    /// <summary>
    /// Resting intensity captured by Initialize; Activate(false) restores it, so Initialize must
    /// run first.
    /// </summary>
    private float _startValue;
    private float _intensityValue;
	private bool _onphase;
    private bool _active = false;
    private float _phaseTime;

	public bool IsActive{ get{ return _active; } }

    public void Initialize()
    {
        _startValue = InitialIntensity;
        _intensityValue = InitialIntensity;
        if(BlueBeacon)
            BlueBeacon.SetFloat("_Intensity", _startValue);
        if (RedBeacon)
            RedBeacon.SetFloat("_Intensity", _startValue);
        if(BlueLight)
        {
            BlueLight.intensity = _startValue;
            BlueLight.enabled = false;
        }
        if (RedLight)
        {
            RedLight.intensity = _startValue;
            RedLight.enabled = false;
        }
    }

    /// <summary>
    /// Passing true removes layer 11 from both lights' culling masks so they stop lighting that
    /// layer; passing false adds it back.
    /// </summary>
    public void SetFirstPersonCamera(bool set)
    {
        if (BlueLight)
        {
            if (!set)
                BlueLight.cullingMask |= 1 << 11;
            else
                BlueLight.cullingMask &= ~(1 << 11);
        }
        if (RedLight)
        {
            if (!set)
                RedLight.cullingMask |= 1 << 11;
            else
                RedLight.cullingMask &= ~(1 << 11);
        }
    }

    void Update()
    {
		if(!_active)
			return;
		
		if(_onphase)
		{
			if(_phaseTime < Time.time)
			{
				// At 5 per second, the climb from the start value to one above it takes about 0.2
				// s.
				if(_intensityValue < _startValue + 1)
				{
					_intensityValue += Time.deltaTime * 5f;

					if(BlueBeacon != null && _active)
						BlueBeacon.SetFloat("_Intensity", _intensityValue);
					if(RedBeacon != null && _active)
						RedBeacon.SetFloat("_Intensity", 1f - _intensityValue); 
				}
				else
				{
					_onphase = false;
					_phaseTime = Time.time + 0.2f;
				}
			}
		}
		else
		{
			if(_phaseTime < Time.time)
			{
				if(_intensityValue > _startValue)
				{
					_intensityValue -= Time.deltaTime * 5f;
					if(BlueBeacon != null && _active)
						BlueBeacon.SetFloat("_Intensity", _intensityValue);
					
					if(RedBeacon != null && _active)
						RedBeacon.SetFloat("_Intensity", 1f - _intensityValue); 
				}
				else
				{
					_onphase = true;
					_phaseTime = Time.time + 0.2f;
				}
			}
		}

        // The lights shine at twice the material value, so a value of 0.8 gives blue 1.6 and red
        // 0.4.
        if(RedLight)
            RedLight.intensity = (1f - _intensityValue) * 2f;
        if(BlueLight)
            BlueLight.intensity = _intensityValue * 2f;
    }

    public void Activate(bool active)
    {
		_active = active;

        // Turning the effect off resets the materials and lights to the start value; the lights
        // are then disabled below.
        if(!_active)
        {
            if (BlueBeacon)
                BlueBeacon.SetFloat("_Intensity", _startValue);
            if (RedBeacon)
                RedBeacon.SetFloat("_Intensity", _startValue);
            if (BlueLight)
                BlueLight.intensity = _startValue;
            if (RedLight)
                RedLight.intensity = _startValue;
        }

        if(BlueLight)
            BlueLight.enabled = active;
        if (RedLight)
            RedLight.enabled = active;
    }
}
