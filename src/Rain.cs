/*
 * Drives a windscreen rain effect and its sound. SetRaining starts or ends a four-second fade of
 * the rain audio and arms the drop build-up, and SwitchWipers cycles the wiper mode. Each frame,
 * Update moves the wiper, plays its animation at that position and writes drop and wiper values
 * into the shared material through AddDroplets2. Drop layers fill one after the other and clear in
 * reverse, and the windscreen object is hidden again once the layer index is back at zero and the
 * fade has ended. Start must run first, as it stores the volumes the fades aim for.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class Rain : MonoBehaviour
{
    public GameObject Windscreen;
    public Material Mat;
    public Animator WipersAnim;
    public float FogStart;
    public float FogEnd = 50f;
    public float CameraPlane = 60f;
    public AudioSource RainInCar;
    public AudioSource RainOutside;

    /// <summary>
    /// Index of the drop layer being faded: 0 drives _Drops1, 1 drives _Drops2, and 2 means both
    /// are full while rain continues.
    /// </summary>
    private int _set;
    private float _alpha;
    /// <summary>
    /// Wiper position from 0 to 1, used as the normalized time of the wiper animation; 0 means
    /// parked.
    /// </summary>
    private float _wiper;
    private float _wiperstep;
    /// <summary>
    /// Mode cycled by SwitchWipers: 0 off, 1 on, 2 on at double speed with shorter end pauses.
    /// </summary>
    private int _wipersstate;
    private bool _raining;
    private Color _defSunLight;
    private Color _defFogColor;
    private float _defFogNear;
    private float _defFogFar;
    private float _defCameraFarClip;
    /// <summary>
    /// Start time of the running audio fade; 0 means none, and the fade code clears it when done.
    /// </summary>
    private float _rainTransitionTime;
    private Color _defAmbientLight;
    private Color _defSkyboxColor;
    private Material _skybox;
    private bool _fogstate;
    private Shader _shader;

    private Light _sunlight;

    public Light SunLight
    {
        set { _sunlight = value; }
    }

    private Camera _maincamera;

    public Camera MainCamera
    {
        set { _maincamera = value; }
    }

    private float _transitionTime = 4f;
    /// <summary>
    /// Time when the wiper's pause at an end of its sweep is over; 0 while it moves.
    /// </summary>
    private float _wiperpause;
    /// <summary>
    /// Grows by 2 per second while the wiper pauses, is added to _WiperAdd, and resets when the
    /// next sweep starts.
    /// </summary>
    private float _rainaddbonus;

    private Color _fogColor;

    public Color FogColor
    {
        set { _fogColor = value; }
    }

    private Color _sunColor;

    public Color SunColor
    {
        set { _sunColor = value; }
    }

    private float _defRainInCarVolume;
    private float _defRainOutsideVolume;
    private AudioSource _rainAudio;
    private float _rainAudioVolume;
    private bool _pause;

    public void SetRaining(bool rain, bool incar)
    {
        if (rain)
        {
            if (_raining == true)
                return;
            _raining = true;
            _rainTransitionTime = Time.time;

            Windscreen.SetActive(true);

            Mat.SetFloat("_Drops1", 0f);
            Mat.SetFloat("_Drops2", 0f);
            Mat.SetFloat("_WiperDir", 1f);
            Mat.SetFloat("_WiperAlpha", 0f);
            Mat.SetFloat("_WiperAdd", 0f);

            // The chosen source starts muted; UpdateEnvironment raises it to the default volume
            // that Start stored.
            if (incar == true)
            {
                _rainAudio = RainInCar;
                _rainAudioVolume = _defRainInCarVolume;
            }
            else
            {
                _rainAudio = RainOutside;
                _rainAudioVolume = _defRainOutsideVolume;
            }

            _rainAudio.volume = 0;
            _rainAudio.Play();
        }
        else
        {
            if (_raining == false)
                return;
            _raining = false;
            _rainTransitionTime = Time.time;

            // Drops the full state back to layer two, so Update clears layer two and then layer
            // one.
            if (_set > 1)
            {
                _set = 1;
            }

            _pause = false;
        }
    }

    public void Pause()
    {
        _pause = true;
    }

    public void Resume()
    {
        _pause = false;
    }

    /// <summary>
    /// Switches the sound to the source for the camera's new place, or to none when not raining,
    /// stopping the old one. Mid-fade the volume resumes at the fraction reached, e.g. 1 s into the
    /// 4 s fade gives a quarter of the default.
    /// </summary>
    public void SetCamraLocation(bool incar)
    {
        AudioSource nextrain = null;

        if (incar == true)
        {
            if (_raining == true)
            {
                nextrain = RainInCar;
                _rainAudioVolume = _defRainInCarVolume;
            }
        }
        else
        {
            if (_raining == true)
            {
                nextrain = RainOutside;
                _rainAudioVolume = _defRainOutsideVolume;
            }
        }

        if (nextrain != _rainAudio)
        {
            if (_rainAudio)
                _rainAudio.Stop();
            _rainAudio = nextrain;
        }

        if (_rainAudio)
        {
            if (_rainTransitionTime > 0)
            {
                var f = (Time.time - _rainTransitionTime) / _transitionTime;
                _rainAudio.volume = Mathf.Lerp(0f, _rainAudioVolume, f);
            }
            else
            {
                _rainAudio.volume = _rainAudioVolume;
            }

            if (!_rainAudio.isPlaying)
                _rainAudio.Play();
        }
    }

    /// <summary>
    /// Cycles 0, 1, 2, 0 and returns the new mode. Turning off leaves the step as it is, so the
    /// current sweep finishes and Update parks the wiper.
    /// </summary>
    public int SwitchWipers()
    {
        _wipersstate++;
        _wipersstate %= 3;
        if (_wipersstate > 0)
            _wiperstep = 1f;
        return _wipersstate;
    }

    // Use this for initialization
    private void Start()
    {
        // Scales both sources by the player's effect volume, keeps that as the fade target, and
        // mutes them until rain starts.
        RainOutside.volume *= LocalPlayer.Instance().SoundFxVolume;
        _defRainOutsideVolume = RainOutside.volume;
        RainOutside.volume = 0;
        RainInCar.volume *= LocalPlayer.Instance().SoundFxVolume;
        _defRainInCarVolume = RainInCar.volume;
        RainInCar.volume = 0;

        Windscreen.SetActive(false);

        Mat.SetFloat("_Drops1", 0f);
        Mat.SetFloat("_Drops2", 0f);
        Mat.SetFloat("_WiperDir", 1f);
        Mat.SetFloat("_WiperAlpha", 0f);
        Mat.SetFloat("_WiperAdd", 0f);
    }

    // Update is called once per frame
    private void Update()
    {
        // When the pause ends, the end reached sets the direction: at 1 the wiper heads back, at
        // or below 0.011 it heads out.
        if (_wiperpause > 0f)
        {
            if (_wiperpause < Time.time)
            {
                if (_wiper >= 1)
                    _wiperstep = -1f;
                if (_wiper <= 0.011f)
                    _wiperstep = 1f;
                _wiperpause = 0f;
                _rainaddbonus = 0;
            }

            _rainaddbonus += Time.deltaTime * 2f;
        }
        else
        {
            // One sweep takes 1 s, or 0.5 s in mode 2.
            _wiper = _wiper + _wiperstep * (Time.deltaTime * (_wipersstate == 2 ? 2 : 1));
        }

        if (_wipersstate > 0)
        {
            if (_wiper > 1f)
            {
                _wiper = 1f;
                if (_wipersstate == 2)
                    _wiperpause = Time.time + 0.1f;
                else
                    _wiperpause = Time.time + 0.4f;
            }

            if (_wiper < 0f)
            {
                // The low end is 0.01 rather than 0 so the animation still plays and the 0.011
                // check sends the wiper out again.
                _wiper = 0.01f;
                if (_wipersstate == 2)
                    _wiperpause = Time.time + 0.1f;
                else
                    _wiperpause = Time.time + 0.4f;
            }
        }
        else
        {
            // With wipers off, a sweep still pauses at the top and returns; at 0 it parks and
            // resets the layer index, so drops build from layer one again.
            if (_wiper > 1f)
            {
                _wiper = 1f;
                _wiperpause = Time.time + 0.4f;
            }

            if (_wiper < 0f)
            {
                _wiper = 0f;
                _wiperstep = 0f;
                _set = 0;
            }
        }

        if (_wiper != 0)
            WipersAnim.Play("Anim", 0, _wiper);

        if (!Windscreen.activeSelf)
            return;

        if (_raining && _rainTransitionTime > 0)
        {
            var f = (Time.time - _rainTransitionTime) / _transitionTime;
            if (f > 1f)
            {
                UpdateEnvironment(1f);
                _rainTransitionTime = 0;
            }
            else
            {
                UpdateEnvironment(f);
            }
        }
        else if (_rainTransitionTime > 0)
        {
            // The fade-out ramps back down, e.g. 3 s after SetRaining(false) f is 0.25.
            var f = 1 - ((Time.time - _rainTransitionTime) / _transitionTime);
            if (f < 0f)
            {
                _rainTransitionTime = 0f;
                UpdateEnvironment(0f);
                if (_set == 0)
                    Windscreen.SetActive(false);
            }
            else
            {
                UpdateEnvironment(f);
            }
        }

        // Paused: the current layer fades, at 2 per second above layer one and 0.5 per second on
        // it, dropping one layer each time it reaches 0.
        if (_pause == true)
        {
            AddDroplets2(_set, _alpha, _wiper, _wiperstep >= 0f);
            if (_set > 0)
                _alpha = Mathf.MoveTowards(_alpha, 0f, Time.deltaTime * 2);
            else
                _alpha = Mathf.MoveTowards(_alpha, 0f, Time.deltaTime / 2f);
            if (_alpha <= 0f && _set > 0)
            {
                _set--;
                _alpha = 1f;
            }
        }
        else
        {
            // With both layers full, layer one flickers at a random level each frame.
            if (_set > 1)
            {
                AddDroplets2(0, Random.Range(0.7f, 1f), _wiper, _wiperstep >= 0f);
            }
            else
            {
                AddDroplets2(_set, _alpha, _wiper, _wiperstep >= 0f);
                // Raining fills the layer at 1 per second; a full layer starts the next at 0, or
                // holds both full once _set passes 1.
                _alpha = Mathf.MoveTowards(_alpha, _raining == true ? 1f : 0f, Time.deltaTime);
                if (_raining == true)
                {
                    if (_alpha >= 1f)
                    {
                        _set++;
                        if (_set > 1)
                            _alpha = 1f;
                        else
                            _alpha = 0f;
                    }
                }
                else
                {
                    // After rain stops, an empty layer either hides the windscreen, when it is
                    // layer one and the fade is done, or hands over to the layer below at full.
                    if (_alpha <= 0f)
                    {
                        if (_set == 0)
                        {
                            if (_rainTransitionTime == 0f)
                            {
                                UpdateEnvironment(0f);

                                Windscreen.SetActive(false);
                            }
                        }
                        else
                        {
                            _set--;
                            _alpha = 1f;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Layer index 0 writes _Drops1 and 1 writes _Drops2.
    /// </summary>
    private void AddDroplets2(int set, float alpha, float wiper, bool positivewipe)
    {
        if (!Windscreen.activeSelf)
            return;

        Mat.SetFloat("_Drops" + (set + 1), alpha);

        if (_wipersstate == 2)
        {
            Mat.SetFloat("_WiperDir", 1f);
            Mat.SetFloat("_WiperAlpha", 1f);
            Mat.SetFloat("_WiperAdd", -0.15f);
        }
        else
        {
            // In modes 0 and 1 the position feeds _WiperAlpha and, unless paused, _WiperAdd:
            // position 0.6 with no bonus gives 0.6 and 0.2.
            Mat.SetFloat("_WiperDir", positivewipe ? 1f : 0f);

            if (wiper > 0)
            {
                if (positivewipe == true)
                {
                    Mat.SetFloat("_WiperAlpha", wiper);
                    if (!_pause)
                        Mat.SetFloat("_WiperAdd", (wiper / 3f) + _rainaddbonus);
                    else
                        Mat.SetFloat("_WiperAdd", 0f);
                }
                else
                {
                    Mat.SetFloat("_WiperAlpha", wiper);
                    if (!_pause)
                        Mat.SetFloat("_WiperAdd", (wiper / 3f) + _rainaddbonus);
                    else
                        Mat.SetFloat("_WiperAdd", 0f);
                }
            }
            else
            {
                Mat.SetFloat("_WiperAlpha", 0f);
                Mat.SetFloat("_WiperAdd", 0f);
            }
        }
    }

    private int lerp(int a, int b, int f)
    {
        f = Mathf.Clamp(f, 0, 100);
        return a + ((f * (b - a)) / 100);
    }

    private void UpdateEnvironment(float f)
    {
        // No source is left when the camera moved while the rain faded out.
        if (_rainAudio)
            _rainAudio.volume = Mathf.Lerp(0f, _rainAudioVolume, f);
    }
}
