/*
 * Drives a car's blinker materials and cancels the signal automatically after a turn. SetDirLights
 * chooses the lit sides and records a steering baseline. FixedUpdate then pulses the _Intensity of
 * the lit materials and watches CarController steering. Each change of signal or blink phase is
 * sent to the optional phase callback as [left, right, lightOn].
 */
using UnityEngine;

public class TurnSignals : MonoBehaviour 
{
    public float InitialIntensity = 0.01f;
    [HideInInspector]
    public CarController _controller;
    public Material DirLeftMat;
    public Material DirRightMat;
    public AudioClip BlinkAudio;

    /// <summary>
    /// Resting intensity, fixed in Awake; each pulse rises to one above it.
    /// </summary>
    private float startValue;
    private float intensityValue;

    private bool _left;
    private bool _right;

    private bool _onphase;
    private float _turnStart;
    private bool _autooff;
    /// <summary>
    /// Time after which the current phase may advance.
    /// </summary>
    private float _phaseTime;

    /// <summary>
    /// Makes the off-phase callback fire only once per off phase.
    /// </summary>
    private bool _phaseEventDone;

    private SSTools.CallbackArg _phaseCallback;

    public bool Left { get { return _left; } }
    public bool Right { get { return _right; } }

    private void Awake()
    {
        // Both materials must already be assigned here, because Awake writes to them directly.
        _controller = GetComponent<CarController>();

        startValue = InitialIntensity;
        intensityValue = InitialIntensity;

        DirLeftMat.SetFloat("_Intensity", startValue);
        DirRightMat.SetFloat("_Intensity", startValue);
    }

    public void SetSignalsCallback(SSTools.CallbackArg phaseOnCallback)
    {
        _phaseCallback = phaseOnCallback;
    }

    /// <summary>
    /// Swaps in new materials and applies the current pulse level to both.
    /// </summary>
    public void Initialize(Material matL, Material matR)
    {
        DirLeftMat = matL;
        DirRightMat = matR;

        DirLeftMat.SetFloat("_Intensity", intensityValue);
        DirRightMat.SetFloat("_Intensity", intensityValue);
    }

    public void SetDirLights(bool left, bool right)
    {
        _left = left;
        _right = right;
        // The steering baseline that the auto-off check compares against; a setting by hand
        // disarms an auto-off armed for the previous signal.
        _turnStart = _controller.steerInput;
        _autooff = false;
        _phaseTime = Time.time;

        DirLeftMat.SetFloat("_Intensity", InitialIntensity);
        DirRightMat.SetFloat("_Intensity", InitialIntensity);

        if (_phaseCallback != null)
            _phaseCallback(new object[]{_left, _right, false});
    }

    void FixedUpdate() 
    {
        if (!_left && !_right) return;

        // One cycle: brighten at 5 per second for about 0.2 s (0.01 to 1.01), hold 0.2 s, dim for
        // about 0.2 s, then hold 0.2 s, roughly 0.8 s in all.
        if (_onphase)
        {
            if (_phaseTime < Time.time)
            {
                // At the top of the ramp, the callback reports the light on, the blink sound plays
                // at volume 0.3, and a 0.2 s hold starts.
                if (intensityValue < startValue+1.0f)
                {
                    intensityValue += Time.deltaTime*5;
                    if (DirLeftMat != null && _left)
                        DirLeftMat.SetFloat("_Intensity", intensityValue);
                    if (DirRightMat != null && _right)
                        DirRightMat.SetFloat("_Intensity", intensityValue);
                }
                else
                {
                    _onphase = false;
                    _phaseTime = Time.time + 0.2f;

                    if (_phaseCallback != null)
                        _phaseCallback(new object[]{_left, _right, true});

                    _phaseEventDone = false;
                    NGUITools.PlaySound(BlinkAudio, 0.3f);
                }
            }
        }
        else
        {
            if (_phaseTime < Time.time)
            {
                if (!_phaseEventDone)
                {
                    _phaseEventDone = true;

                    if (_phaseCallback != null)
                        _phaseCallback(new object[]{_left, _right, false});
                }

                // Dims back to the resting level, then schedules the next brightening after 0.2 s.
                if (intensityValue > startValue)
                {
                    intensityValue -= Time.deltaTime*5;
                    if (DirLeftMat != null && _left)
                        DirLeftMat.SetFloat("_Intensity", intensityValue);
                    if (DirRightMat != null && _right)
                        DirRightMat.SetFloat("_Intensity", intensityValue);
                }
                else
                {
                    _onphase = true;
                    _phaseTime = Time.time + 0.2f;
                }
            }
        }

        // Auto-off: steering more than 0.4 away from the baseline arms it, and returning within
        // 0.2 of the baseline clears both sides. Example: baseline 0, steering to 0.5 arms it, and
        // steering back to 0.1 cancels the signal.
        if (_left || _right)
        {
            if (!_autooff)
            {
                if (Mathf.Abs(_turnStart - _controller.steerInput) > 0.4f)
                    _autooff = true;
            }
            else
            {
                if (Mathf.Abs(_turnStart - _controller.steerInput) < 0.2f)
                {
                    _autooff = false;
                    _left = false;
                    _right = false;
                    DirLeftMat.SetFloat("_Intensity", InitialIntensity);
                    DirRightMat.SetFloat("_Intensity", InitialIntensity);
                    if (_phaseCallback != null)
                        _phaseCallback(new object[]{_left, _right, false});
                }
            }
        }
    }
}
