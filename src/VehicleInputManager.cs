/*
 * Drives one player vehicle on top of the CarController base. Each physics step, GetInput reads
 * pedals and steering from the bound PlayerInput. It then applies any gear change queued by
 * PerformGearboxAction, the cruise-control throttle and the handbrake latch before handing the
 * values to the base class. FixedUpdate keeps the shared state current: it tracks distance for
 * achievements, lets dirt decay and pushes it to the paint materials, scales wheel grip with speed
 * and drops cruise control when the vehicle slows. Initialize must run, with a PlayerInput and
 * VehicleProperties, before GetInput is used, because _input is read there without a check. The
 * remaining methods switch camera views, headlamps, rain, paint, wheels and accessories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VehicleInputManager : CarController
{
    public GameObject[] Headlamps;
    public Renderer[] ShadowCasters;
    public Renderer[] PaintTargets;
    public Material Aluminium;
    public Material Chrome;
    public Transform[] DrivingCameras;
    public GameObject[] InteriorObjects;
    public GameObject[] ExteriorObjects;
    public VehicleDashboard Dashboard;
    public AudioSource HornAudio;
    public ParticleSystem[] Exhausts;
    public GameObject AccessoryRoot;


    protected PlayerInput _input;
    protected Transform _transf;
    protected MonoBehaviour _MainCameraScript;
    protected Vector3 _prevPos;
    protected CarGameManager _gm;
    protected TrafficWaypoint _currentWaypoint;
    protected IWManager _iw;
    protected UISprite _fuelui;
    protected UILabel _speedui;
    protected AccessoryProperties[] _accessories;
    /// <summary>
    /// Raw distance moved in world units, added up each physics step; TravelDistance converts it.
    /// </summary>
    protected float _travelDistance;
    /// <summary>
    /// Last TravelDistance value already reported to the achievement counter.
    /// </summary>
    protected int _prevDistance;
    protected FuelTank _fuelTank;
    protected Rain _rain;
    protected Axles _axles;
    protected AlarmBeacons _beacons;
    protected int _dirtid;
    protected int _reflectcolorid;
    /// <summary>
    /// Dirt level; FixedUpdate clamps it to 0..1 and ApplyDirt writes it to the paint, aluminium
    /// and chrome materials.
    /// </summary>
    protected float _dirt;
    protected float _water;
    protected float _suppressant;
    protected IWGameManager _ggm;
    protected bool _disableDriverInputs;
    protected Vector3 _defaultSeatPosition;
    protected int _cam;
    /// <summary>
    /// Headlamp flare kept aside while the top camera is active, so a later SetCamera call can put
    /// it back.
    /// </summary>
    private Flare _flare;
    /// <summary>
    /// Index into Headlamps of the beam used when the lights are switched on.
    /// </summary>
    protected int _beam;
    /// <summary>
    /// Gear queued by PerformGearboxAction; -1 means nothing is queued, and GetInput resets it to
    /// -1 after one use.
    /// </summary>
    protected int _pendingGear = -1;
    /// <summary>
    /// Cruise target speed in drivetrain velo units; 0 means cruise control is off.
    /// </summary>
    private float _cruiseVelo;
    private SSTools.CallbackArg _cruiseStatusCallback;
    /// <summary>
    /// Throttle that FixedUpdate computes from the cruise speed error; GetInput uses it in place of
    /// the player's throttle.
    /// </summary>
    private float _cruiseThrottle;
    protected float _waterCapacity = 1;
    protected float _pumpPower = 10;
    /// <summary>
    /// Seat offsets for up/down, forward/back and left/right, each 0..1; 0.5 leaves the seat at its
    /// default position.
    /// </summary>
    protected float[] _seatpos = new float[] { 0.5f, 0.5f, 0.5f };
    /// <summary>
    /// Handbrake latch holding only 0 or 1, set by ToggleHandBrake and SetHandBrake.
    /// </summary>
    private float _handbrake;

    public MonoBehaviour MainCameraScript { get { return _MainCameraScript; } }

    /// <summary>
    /// Returns position and Euler rotation rounded to two decimals. A vehicle below y = -100 gives
    /// an empty dictionary, so DeserializeState on that result leaves the transform as it is.
    /// </summary>
    public virtual IDictionary SerializeState()
    {
        Dictionary<string, object> state = new Dictionary<string, object>();

        if (_transf.position.y < -100)
            return state;

        state.Add("pos", new float[] {(float)Math.Round(_transf.position.x,2), (float)Math.Round(_transf.position.y,2), 
            (float)Math.Round(_transf.position.z,2) });

        state.Add("rot", new float[] { (float)Math.Round(_transf.eulerAngles.x, 2), (float)Math.Round(_transf.eulerAngles.y, 2),
            (float)Math.Round(_transf.eulerAngles.z,2) });

        return state;
    }

    /// <summary>
    /// Restores the pose written by SerializeState. When the stored y is below -100, it deletes the
    /// "trailer" entry from the caller's dictionary and returns before touching position or
    /// rotation. Each list must hold at least three numbers.
    /// </summary>
    public virtual void DeserializeState(IDictionary d)
    {
        if (d == null)
            return;

        if (d.Contains("pos"))
        {
            IList pos = d["pos"] as IList;
            if (SSTools.ToFloat(pos[1]) < -100)
            {
                d.Remove("trailer");
                return;
            }

            _transf.position = new Vector3(SSTools.ToFloat(pos[0]), SSTools.ToFloat(pos[1]), SSTools.ToFloat(pos[2]));
        }
        if (d.Contains("rot"))
        {
            IList rot = d["rot"] as IList;
            _transf.eulerAngles = new Vector3(SSTools.ToFloat(rot[0]), SSTools.ToFloat(rot[1]), SSTools.ToFloat(rot[2]));
        }
    }

    public virtual Bounds GetBounds() 
    {
        return SSTools.CalculateBounds(gameObject);
    }

    public void StartRain(bool rain)
    {
        if (!_rain)
            return;

        _rain.SetRaining(rain, IsFirstPersonCamera());
    }

    public void PauseRain()
    {
        if (!_rain)
            return;

        _rain.Pause();
    }

    public void ResumeRain()
    {
        if (!_rain)
            return;

        _rain.Resume();
    }

    public int OnWipers()
    {
        if (!_rain)
            return 0;

        return _rain.SwitchWipers();
    }

    public bool IsRainSystemAvailable()
    {
        return _rain != null;
    }

    /// <summary>
    /// Converts the raw world-unit distance with the fixed factor 1000/108, so 108 units read as
    /// 1000 and 54 units read as 500. The setter applies the inverse, so 1000 stores 108.
    /// </summary>
    public int TravelDistance
    {
        get { return Mathf.RoundToInt(_travelDistance*1000/(27*4));}
        set { _travelDistance = value/1000f*(27*4); }
    }

    /// <summary>
    /// Prevents the next FixedUpdate from counting a jump, for example after teleporting, as
    /// distance travelled.
    /// </summary>
    public void ResetDistancePosition()
    {
        _prevPos = _transf.position;
    }

    public TrafficWaypoint Waypoint
    {
        get { return _currentWaypoint; }
        set { _currentWaypoint = value; }
    }

    public Drivetrain Drivetrain
    {
        get { return drivetrain; }
    }

    public float Dirt
    {
        get { return _dirt; }
        // Setting Dirt pushes the new value to the materials at once, without clamping;
        // FixedUpdate clamps it on its next step.
        set { _dirt = value; ApplyDirt();}
    }

    public float Water
    {
        get { return _water; }
        set { _water = (value<0) ? 0 : value; }
    }

    public float Suppressant
    {
        get { return _suppressant; }
        set { _suppressant = (value < 0) ? 0 : value; }
    }

    public float WaterCapacity
    {
        get { return _waterCapacity; }
    }

    public float PumpPower
    {
        get { return _pumpPower; }
    }

    public AlarmBeacons Beacons
    {
        get { return _beacons; }
    }

    public FuelTank FuelTank
    {
        // Caches the drivetrain's first fuel tank. If the drivetrain has no tanks, this stays null
        // and the drivetrain is checked again on each call.
        get 
        {
            if (_fuelTank == null && drivetrain.fuelTanks.Length > 0)
                _fuelTank = drivetrain.fuelTanks[0];

            return _fuelTank;
        }
    }

    public MonoBehaviour CameraScript { get { return _MainCameraScript; } }

    public float Velocity { get { return drivetrain ? drivetrain.velo : 0;} }

    public AccessoryProperties[] Accessories
    { 
        // With an AccessoryRoot, it scans the root's children, inactive ones included, for as long
        // as the cache is empty. Without one, it returns an empty array.
        get 
        {
            if (AccessoryRoot)
            {
                if (_accessories == null || _accessories.Length == 0)
                    _accessories = AccessoryRoot.GetComponentsInChildren<AccessoryProperties>(true);
            }
            else
            if (_accessories == null)
                _accessories = new AccessoryProperties[0];

            return _accessories;
        }
    }

    /// <summary>
    /// Caches components and shader property IDs. If no CarGameManager exists, _MainCameraScript
    /// stays null, and Initialize and SetCamera later dereference it.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _transf = transform;
        _gm = GameManager.Instance() as CarGameManager;
        if (_gm)
        {
            _MainCameraScript = _gm.MainCamera.GetComponent<CameraSmoothFollow>();
        }
        _ggm = (_gm as IWGameManager);
        _rain = GetComponentInChildren<Rain>();
        _axles = GetComponent<Axles>();
        _dirtid = Shader.PropertyToID("_DirtAmount");
        _reflectcolorid = Shader.PropertyToID("_ReflectColor");
    }


    // Use this for initialization
    protected override void Start()
    {
        base.Start();

        if (GameMenuHelper.Instance)
        {
            _fuelui = GameMenuHelper.Instance.Fuel;
            // The fuel gauge's parent object is shown only when the vehicle has a fuel tank.
            _fuelui.transform.parent.gameObject.SetActive(FuelTank != null);
            _speedui = GameMenuHelper.Instance.Speed;
        }

        foreach (Renderer r in ShadowCasters)
            r.receiveShadows = false;
        // Seeds the previous position so the first FixedUpdate does not count the distance from
        // the world origin.
        _prevPos = _transf.position;
    }


    // Update is called once per frame
    protected override void Update()
    {
        base.Update();

	    if (Exhausts != null)
	    {
            foreach (ParticleSystem ps in Exhausts)
            {
                // Exhausts stop emitting when the tank is empty. Emission rate and start speed
                // scale with rpm, for example 3000 rpm gives 36 per second and 1.5. Smoke darkens
                // with throttle. Without a tank the engine never runs dry, so they always emit.
                if (FuelTank == null || FuelTank.currentFuel > 0)
                {
                    ps.emissionRate = drivetrain.rpm * 0.012f;
                    ps.startSpeed = drivetrain.rpm * 0.0005f;
                    ps.startColor = Color.Lerp(Color.white, Color.black, throttle);
                }
                else
                {
                    ps.emissionRate = 0;
                }
            }
        }

        if(FuelTank != null && _fuelui != null)
        {
            // Gauge colour bands on the fill fraction: at least 0.5 is dark green, at least 0.3
            // yellow, at least 0.15 orange, anything lower red. For example, 40 of 100 litres
            // gives 0.4 and shows yellow.
            _fuelui.fillAmount = FuelTank.currentFuel / FuelTank.tankCapacity;
            if (_fuelui.fillAmount >= 0.5f)
            {
                _fuelui.color = SSTools.darkgreen;
            }
            else if (_fuelui.fillAmount >= 0.3f)
            {
                _fuelui.color = Color.yellow;
            }
            else if (_fuelui.fillAmount >= 0.15f)
            {
                _fuelui.color = SSTools.orange;
            }
            else
            {
                _fuelui.color = Color.red;
            }
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
	   
        if (_speedui != null)
        {
            _speedui.text = Mathf.RoundToInt(drivetrain.FakeVeloKmh).ToString();
        }

        if (_cruiseVelo > 0)
        {
            // Below 3 the cruise mode switches off and the listener is told. The early return also
            // skips the distance, dirt, grip and parking-brake updates for this step.
            if (drivetrain.velo < 3)
            {
                _cruiseVelo = 0;
                if (_cruiseStatusCallback != null)
                    _cruiseStatusCallback(false);
                return;
            }

            // The throttle follows the speed shortfall scaled by 4, and Lerp clamps it to 0.1..1.
            // For example, target 20 and speed 18 give dv = 2, so 0.5, so a throttle of 0.55; at
            // or above the target it stays at 0.1.
            float dv = _cruiseVelo - drivetrain.velo;
            _cruiseThrottle = Mathf.Lerp(0.1f, 1, (dv / 4)); ;
        }


        float dist = (_transf.position - _prevPos).magnitude;
        _travelDistance += dist;
        _prevPos = _transf.position;
        // Whole thousands of TravelDistance are reported, and the remainder carries over. For
        // example, d = 2350 reports 2 and sets _prevDistance 350 below the current value.
        int d = TravelDistance - _prevDistance;
        if (d >= 1000)
        {
            int m = d/1000;
            _prevDistance = TravelDistance - (d - m*1000);
            AchievementManager.Instance.AddProgress("distance", m);
        }

        // Dirt wears off at 1e-4 per world unit moved, so full dirt clears after 10000 units.
        // ApplyDirt then runs on every physics step.
        _dirt -= dist * 1E-4f;
        _dirt = Mathf.Clamp01(_dirt);
        ApplyDirt();

        // Above 30 on the displayed speed, every wheel gets half the largest absolute lateral
        // slip, capped at 0.5, as gripSlip. Each wheel also gets gripVelo = (speed - 30) * 0.001,
        // so 80 gives 0.05. Below 30, the wheels keep their last values.
        if (drivetrain.FakeVeloKmh > 30)
        {
            float slip = 0;
            foreach (Wheel w in _axles.allWheels)
            {
                float s = Mathf.Abs(w.lateralSlip);
                if (s > slip)
                    slip = s;
            }

            foreach (Wheel w in _axles.allWheels)
            {
                w.gripSlip = Mathf.Clamp01(slip) * 0.5f;
                w.gripVelo = (drivetrain.FakeVeloKmh - 30) * 0.001f;
            }
        }
        
        if (GameMenuHelper.Instance)
            GameMenuHelper.Instance.ParkingBrake.gameObject.SetActive(drivetrain.velo < 2);
    }

    protected override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput,
        out float clutchInput, out bool startEngineInput, out int targetGear)
    {

        _input.GetInput(out throttleInput, out brakeInput, out steerInput, out handbrakeInput);

        // A queued gear is applied unless the shift crosses between reverse and a forward gear
        // while velo is above 1. In that case grindGears is set and the current gear is kept. From
        // neutral or any other gear below first, the queued gear always applies.
        if (_pendingGear >= 0)
        {
            if (drivetrain.gear == drivetrain.firstReverse)
            {
                if (_pendingGear >= drivetrain.first && drivetrain.velo > 1)
                {
                    drivetrain.grindGears = true;
                    targetGear = drivetrain.gear;   // want to shift into gear at >1mps
                }
                else
                    targetGear = _pendingGear;
            }
            else
            {
                if (drivetrain.gear >= drivetrain.first)
                {
                    if (_pendingGear == drivetrain.firstReverse && drivetrain.velo > 1)
                    {
                        drivetrain.grindGears = true;
                        targetGear = drivetrain.gear; // want to shift into gear at >1mps
                    }
                    else
                        targetGear = _pendingGear;
                }
                else
                    targetGear = _pendingGear;
            }
            _pendingGear = -1;
        }
        else
        {
            targetGear = drivetrain.gear;
        }

        // The PlayerInput gear is synced only once the drivetrain already sits in the target gear.
        // In reverse, the follow camera locks when orbited; in any other gear it unlocks.
        if (drivetrain.gear == targetGear)
        {
            if (_input.Gear != drivetrain.gear)
            {
                _input.SetGear(drivetrain.gear);
                if (drivetrain.gear == drivetrain.firstReverse)
                {
                    CameraSmoothFollow c;
                    c = CameraScript as CameraSmoothFollow;
                    if (c)
                        c.LockWhenOrbited = true;
                }
                else
                {
                    CameraSmoothFollow c;
                    c = CameraScript as CameraSmoothFollow;
                    if (c)
                        c.LockWhenOrbited = false;
                }
            }
        }

        if (_cruiseVelo > 0)
        {
            // Braking above 0.2 lowers the cruise target by 4 per second and cancels cruise below
            // 5. Throttle above 0.9 raises the target by 1 per second. The player's throttle is
            // then replaced.
            if (brakeInput > 0.2f)
            {
                _cruiseVelo -= 4*Time.deltaTime;
                if (_cruiseVelo < 5)
                {
                    _cruiseVelo = 0;
                    if (_cruiseStatusCallback != null)
                        _cruiseStatusCallback(false);
                }
            }
            else
            {
                if (throttleInput > 0.9f)
                    _cruiseVelo += Time.deltaTime;
            }
            throttleInput = _cruiseThrottle;
        }

        clutchInput = 0;
        startEngineInput = false;

        // Runs after the cruise step, so disabling driver input also cancels the cruise throttle.
        if (_disableDriverInputs)
        {
            steerInput = 0;
            throttleInput = 0;
            brakeInput = 0;
        }

        // The player's own handbrake value is always replaced by the latch.
        handbrakeInput = _handbrake;
    }

    /// <summary>
    /// Binds the input and callbacks, applies the vehicle properties and the gearbox mode, then
    /// starts the vehicle moving. Gearbox 0 keeps auto-reverse, 1 turns auto-reverse off, and 2 or
    /// more also enables the shifter and manual mode. Any out-of-range Cam at or above the camera
    /// count falls back to 0.
    /// </summary>
    public virtual void Initialize(VehicleProperties vp, PlayerInput input, int Cam, int gearbox)
    {
        _input = input;
        SteeringWheel wheel = GetComponentInChildren<SteeringWheel>();
        if (wheel != null)
            wheel.carController = this;

        // The default seat position must be captured from camera 0 before the saved seat offsets
        // are applied to it.
        _defaultSeatPosition = DrivingCameras[0].localPosition;
        _seatpos = vp.SeatPos;
        UpdateFirstPersonSeatPos();

        TurnSignals signals = GetComponent<TurnSignals>();
        if(signals)
            signals.SetSignalsCallback(OnTurnSignals);

        CameraFreeView cfv = _MainCameraScript.GetComponent<CameraFreeView>();
        if (cfv != null)
            cfv.Controller = this;

        if (Cam >= DrivingCameras.Length)
            Cam = 0;

        _cam = SetCamera(Cam);

        // This local shadows the inherited drivetrain field and is what the gearbox settings below
        // are applied to.
        Drivetrain drivetrain = GetComponent<Drivetrain>();

        // cleanup is true here, so accessories that are not chosen are destroyed rather than
        // hidden.
        SetProperties(vp, true);

        // Sanitize Gearbox
        if (vp.ID == 20 && gearbox > 1)
            gearbox = 1;

        if(gearbox > 0)
            drivetrain.autoReverse = false;

        if (gearbox > 1)
            drivetrain.shifter = true;

        if (gearbox > 1)
            drivetrain.automatic = false;

        drivetrain.gear = drivetrain.first; // squash the arbitrary neutral gear that was set in DT awake function

        _input.SetGearbox(gearbox, drivetrain); // Sets initial gear, too
        _input.SetGear(drivetrain.gear);

        // Binds the gearbox action only if nothing is bound yet, so a handler assigned earlier is
        // kept.
        if(input.GearboxAction == null)
            input.GearboxAction = PerformGearboxAction;

        _input.BindCallbacks(PerformDirLeftAction, PerformDirRightAction, PerformHornAction);

        Rigidbody rigidBody = GetComponent<Rigidbody>();
        // Gives a slightly softer front (0.9) and firmer rear (1.1) than the neutral rate.
        SetSuspensionProperties(rigidBody.mass, 0.9f, 1.1f);

        _iw = IWManager.Instance;
        // Subscribes to route events; a handler from an earlier call is removed first, and
        // OnDestroy removes it.
        _iw.OnTargetReached -= OnIWTargetReached;
        _iw.OnTargetReached += OnIWTargetReached;
        rigidBody.velocity = _transf.forward * 1;  // give it a kick start
    }

    // set up suspension rates, frontCoef is (0->1), rearCoef is (0->1)
    public void SetSuspensionProperties(float mass, float frontCoef = 1, float rearCoef = 1)
    {
        Wheel[] wheels = _axles.allWheels;           // wheels weight in N
        // Per-wheel load over the rear axle's travel gives the rate, and the rear travel is used
        // for all axles. For example, 1500 kg on 4 wheels gives 3675 N; with 0.2 travel that is
        // 18375, times 1.25 is 22968.75, and a 0.9 front coefficient gives 20671.9.
        float force = mass * 9.8f / wheels.Length;
        float newrate = force / _axles.rearAxle.suspensionTravel;
        newrate *= 1.25f; // account for wheel and suspension weight
        _axles.frontAxle.suspensionRate = newrate * frontCoef;
        _axles.rearAxle.suspensionRate = newrate * rearCoef;
        foreach (Axle axle in _axles.otherAxles)
        {
            axle.suspensionRate = newrate * rearCoef;
            foreach (Wheel wheel in axle.wheels)
            {
                wheel.suspensionRate = newrate * rearCoef;
            }
        }

        foreach (Wheel w in _axles.frontAxle.wheels)
            w.suspensionRate = newrate * frontCoef;

        foreach (Wheel w in _axles.rearAxle.wheels)
            w.suspensionRate = newrate * rearCoef;
    }

    /// <summary>
    /// The drivetrain must get its torque curve and gear ratios before CalcValues and
    /// CalcIdleThrottle run. _dirt is set before SetPaint so that the new paint material receives
    /// the current dirt level.
    /// </summary>
    public void SetProperties(VehicleProperties vp, bool cleanup=false)
    {
        WheelProperties wheelProperties = vp.GetWheel(vp.ActiveWheel);
        PaintProperties paintProperties = vp.GetPaint();

        Drivetrain drivetrain = GetComponent<Drivetrain>();
        drivetrain.shiftTime = vp.GetShiftTime();
        drivetrain.SetTorqueCurve(vp.GetTorqueCurve(), true);
        drivetrain.SetGearRatios(vp.GetGears(), vp.GetFinalDrive());
        drivetrain.fuelConsumptionAtConstantSpeed = vp.GetFuelConsumption();
        drivetrain.CalcValues(1, true);
        drivetrain.CalcIdleThrottle();

        FuelTank ft = GetComponent<FuelTank>();

        if (ft)
        {
            ft.tankCapacity = vp.GetTankCapacity();
            ft.currentFuel = vp.Fuel;
        }

        _dirt = vp.Dirt;

        _water = vp.Water;
        _waterCapacity = vp.WaterCapacity;
        _suppressant = vp.Suppressant;
        _pumpPower = vp.GetPumpPower();

        // The custom colour is written into the custom paint's shared material itself, before that
        // material is assigned.
        if (paintProperties == vp.CustomPaint)
            paintProperties.Mat.color = vp.CustomColor;

        SetPaint(paintProperties);
        SetWheels(wheelProperties);
        SetAccessories(vp.Accessories, cleanup);
    }

    protected void PerformGearboxAction(object arg)
    {
        // args[0] true means args[1] is an exact gear index. False means args[1] is a direction:
        // positive queues first gear from reverse or neutral, and zero or negative queues reverse
        // from any forward gear or neutral. A positive direction while already in a forward gear
        // queues nothing.
        object[] args = arg as object[];

        if ((bool)args[0])
        {
            _pendingGear = (int)args[1];
        }
        else
        {
            // auto-blip
            int delta = (int)args[1];

            if (delta > 0)
            {
                if (drivetrain.gear == drivetrain.firstReverse || drivetrain.gear == drivetrain.neutral)
                {
                    _pendingGear = drivetrain.first;
                }
            }
            else
            {
                if (drivetrain.gear >= drivetrain.first || drivetrain.gear == drivetrain.neutral)
                {
                    _pendingGear = drivetrain.firstReverse;
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (_iw)
            _iw.OnTargetReached -= OnIWTargetReached;
    }

    private void OnIWTargetReached(object arg)
    {
        // Expects [destination, route data, index of the reached target, target count]. It moves
        // on to the next target, or clears the route after the last one.
        object[] args = arg as object[];
        IWDestination dest = args[0] as IWDestination;
        IWManager.IWRouteData routeData = args[1] as IWManager.IWRouteData;
        int current = (int)args[2];
        int count = (int)args[3];

        Debug.Log("OnIWTargetReached: " + current + ", " + count);
        if (current + 1 < count)
        {
            _iw.SetRouteTarget(current + 1);
        }
        else
        {
            _iw.ClearRoute();
        }

    }
    private void OnTurnSignals(object arg)
    {
        object[] args = arg as object[];
        _input.SetDirLights((bool)args[0], (bool)args[1], (bool)args[2]);
    }

    /// <summary>
    /// The horn loops while the argument is true and stops on false; it does nothing without an
    /// AudioSource.
    /// </summary>
    private void PerformHornAction(object args)
    {
        bool playing = (bool)args;
        if(HornAudio)
        {
            if(playing)
            {
                HornAudio.loop = true;
                HornAudio.Play();
            }
            else
            {
                HornAudio.Stop();
            }
        }
    }

    private void PerformDirLeftAction()
    {
        TurnSignals signals = GetComponent<TurnSignals>();

        if (signals)
        {
            // Toggles the left signal and always clears the right, so pressing left while right is
            // on switches straight to left.
            signals.SetDirLights(!signals.Left, false);
        }
    }

    private void PerformDirRightAction()
    {
        TurnSignals signals = GetComponent<TurnSignals>();

        if (signals)
        {
            signals.SetDirLights(false, !signals.Right);
        }
    }

    public void AddFuel(float f)
    {
        if (FuelTank != null)
            FuelTank.currentFuel += f;
    }

    public float GetFuelLevel()
    {
        if (FuelTank != null)
            return FuelTank.currentFuel;

        return 0;
    }

    public float GetFuelConsumed()
    {
        if (FuelTank != null)
            return FuelTank.FuelConsumed;

        return 0;
    }

    public void ResetFuelConsumed()
    {
        if (FuelTank != null)
            FuelTank.FuelConsumed = 0;
    }

    public int ActiveCamera
    {
        get { return _cam; }
    }

    /// <summary>
    /// Cycles through the driving cameras; for example, with 3 cameras index 2 wraps to 0. With one
    /// camera or none, it returns 0 and changes nothing.
    /// </summary>
    public virtual int ChangeCamera()
    {
        if (DrivingCameras.Length <= 1)
            return 0;

        _cam = ++_cam % DrivingCameras.Length;
        SetCamera(_cam);

        if (_rain)                          // might need to turn off drops when camera went inside the car
            _rain.SetCamraLocation(IsFirstPersonCamera());

        return _cam;
    }


    public virtual int GetMaxCameras()
    {
        return DrivingCameras.Length;
    }

    public virtual bool IsFirstPersonCamera()
    {
        return DrivingCameras[_cam].tag == "FirstPersonCamera";
    }

    public virtual int GetActiveCamera()
    {
        return _cam;
    }

    /// <summary>
    /// The three camera scripts are fetched from whatever _MainCameraScript currently is, so they
    /// must share its GameObject. The tag of the chosen camera picks the branch. FirstPersonCamera
    /// gives a parented free view. FollowCamera gives an unparented smooth follow, sized from the
    /// camera's local offsets. Any other tag fixes the camera at that transform, and TopCamera also
    /// enables the top follow.
    /// </summary>
    public int SetCamera(int Cam)
    {
        CameraSmoothFollow camMtn = _MainCameraScript.GetComponent<CameraSmoothFollow>();
        CameraFreeView cfv = _MainCameraScript.GetComponent<CameraFreeView>();
        CameraTopFollow ctf = _MainCameraScript.GetComponent<CameraTopFollow>();
        

        // FirstPersonObjects shows the interior like a first-person view but uses the fixed-camera
        // branch below.
        bool firstpersonobject = DrivingCameras[Cam].tag == "FirstPersonObjects";
        bool firstpersoncam = DrivingCameras[Cam].tag == "FirstPersonCamera";
        bool followCam = !firstpersoncam && DrivingCameras[Cam].tag == "FollowCamera";

        ActivateFirstPersonObjects(firstpersoncam || firstpersonobject);

        // Restores the flare saved when the top camera was active to every lit headlamp.
        foreach (GameObject hmp in Headlamps)
            if (hmp.activeSelf && _flare)
                hmp.GetComponent<Light>().flare = _flare;

        if (_beacons)
            _beacons.SetFirstPersonCamera(firstpersoncam);

        if (firstpersoncam)
        {
            _MainCameraScript = cfv;
            _MainCameraScript.transform.parent = _transf;
            _MainCameraScript.transform.localEulerAngles = DrivingCameras[Cam].localEulerAngles;
            cfv.Target = DrivingCameras[Cam];
            cfv.enabled = true;
            camMtn.enabled = false;
            ctf.enabled = false;
            cfv.Reset();
            return Cam;
        }
        if (followCam)
        {
            camMtn.enabled = true;
            cfv.enabled = false;
            ctf.enabled = false;
            _MainCameraScript = camMtn;
            _MainCameraScript.transform.parent = null;
            CameraSettings cs = DrivingCameras[Cam].GetComponent<CameraSettings>();
            camMtn.Target = _transf;
            camMtn.Distance = Mathf.Abs(DrivingCameras[Cam].localPosition.z);
            camMtn.Height = Mathf.Abs(DrivingCameras[Cam].localPosition.y);
            if (cs != null)
                camMtn.TargetHeightRatio = cs.HeightRatio;
            else
                camMtn.TargetHeightRatio = 0.5f;
            camMtn.Reset();

            return Cam;
        }

        // In this branch _MainCameraScript keeps its previous value unless the camera is a
        // TopCamera.
        cfv.enabled = false;
        camMtn.enabled = false;
        _MainCameraScript.transform.position = DrivingCameras[Cam].position;
        _MainCameraScript.transform.rotation = DrivingCameras[Cam].rotation;
        _MainCameraScript.transform.parent = _transf;
        if (DrivingCameras[Cam].tag == "TopCamera")
        {
            ctf.enabled = true;
            // Removes the lit headlamps' flares for the top view; only the first flare found is
            // kept for later restoring.
            foreach (GameObject hmp in Headlamps)
                if (hmp.activeSelf)
                {
                    if (_flare == null)
                        _flare = hmp.GetComponent<Light>().flare;
                    hmp.GetComponent<Light>().flare = null;
                }
            ctf.Reset();
            _MainCameraScript = ctf;
        }
        else
        {
            ctf.enabled = false;
        }

        return Cam;

    }

    /// <summary>
    /// Each ShadowCaster's parent must have a Renderer. Inside views hide the casters and stop
    /// their parents receiving shadows, and outside views reverse this.
    /// </summary>
    protected void ActivateFirstPersonObjects(bool active)
    {
        foreach (GameObject go in InteriorObjects)
            go.SetActive(active);
        foreach (GameObject go in ExteriorObjects)
                go.SetActive(!active);
        
        if (Dashboard)
        {
            Dashboard.ShowNeedles(active);
        }

        foreach (Renderer r in ShadowCasters)
        {
            r.transform.parent.GetComponent<Renderer>().receiveShadows = !active;
            r.enabled = !active;
        }
    }

    /// <summary>
    /// Accepts a waypoint only when it differs from the current one and faces less than 90 degrees
    /// from the vehicle's forward direction. An accepted waypoint becomes the current one.
    /// </summary>
    protected bool CheckValidWaypoint(TrafficWaypoint tw)
    {
        if (tw == null)
            return false;

        if (tw == _currentWaypoint)
            return false;

        float angle = Vector3.Angle(_transf.forward, tw.Transf.forward);

        if (angle >= 90)
        {
            return false;
        }

        _currentWaypoint = tw;
        return true;
    }

    private void OnTriggerEnter(Collider col)
    {

        // Runs only for the side effect of updating the current waypoint.
        TrafficWaypoint tw = col.GetComponent<TrafficWaypoint>();
        if (!CheckValidWaypoint(tw))
            return;
    }

    public void OnMapShift(Vector3 shift)
    {
        // Only the smooth-follow camera is reset; other camera scripts keep their state.
        CameraSmoothFollow smoothFollow = _MainCameraScript as CameraSmoothFollow;
        if (smoothFollow)
            smoothFollow.Reset();
    }

    public bool ChangeHeadlights()
    {
        bool on = false;
        // Works as an on/off toggle. If any lamp is lit, all go off; if none is lit, only the
        // _beam lamp comes on. It returns whether any lamp is lit afterwards.
        for (int i = 0; i < Headlamps.Length; i++)
        {
            Headlamps[i].SetActive(!Headlamps[i].activeSelf && i == _beam);
            on |= Headlamps[i].activeSelf;
        }
        return on;
    }

    public int ChangeBeam()
    {
        // Switches the beam lamp even while the lights are off, so this also turns the lights on.
        // For example, with 2 lamps _beam moves from 1 to 0.
        Headlamps[_beam].SetActive(false);
        _beam = (_beam + 1) % Headlamps.Length;
        Headlamps[_beam].SetActive(true);
        return _beam;
    }

    /// <summary>
    /// Looks only at the first lamp, so it reports false while a later beam is the lit one.
    /// </summary>
    public bool IsHeadlamps() { return Headlamps[0].activeSelf; }
    public int GetHeadlampBeam() { return _beam; }

    /// <summary>
    /// Toggles cruise control. It engages only above 5, holding the current speed, and stores this
    /// callback for later notices. Disengaging notifies the stored callback, not the one passed in.
    /// </summary>
    public void SetCruiseControl(SSTools.CallbackArg stateCallback) 
    { 
        if (_cruiseVelo == 0)
        {
            if (drivetrain.velo > 5)
            {
                _cruiseStatusCallback = stateCallback;
                _cruiseVelo = drivetrain.velo;
                if (_cruiseStatusCallback != null)
                    _cruiseStatusCallback(true);
            }
        }
        else
        {
            _cruiseVelo = 0;
            _cruiseThrottle = 0;
            if (_cruiseStatusCallback != null)
                _cruiseStatusCallback(false);
        }
    }

    public void SetWheels(WheelProperties p)
    {
        if (!p)
            return;

        Axles axles = GetComponent<Axles>();
        
        // Front wheels take the front mesh; rear and extra axles take the rear mesh. A second
        // material fills slot 1, adding the slot when there is only one. With no second material,
        // a two-slot renderer is cut back to its first material.
        foreach(Wheel w in axles.frontAxle.wheels)
        {
            Transform pivot = w.model;

            pivot.GetComponentInChildren<MeshFilter>().mesh = p.FrontMesh;

            if (p.SecondMaterial != null)
            {
                Renderer r = pivot.GetComponentInChildren<MeshFilter>().GetComponent<Renderer>();
                
                Material[] mats = r.sharedMaterials;
                if (mats.Length == 1)
                {
                    Material[] m = new Material[2];
                    m[0] = mats[0];
                    mats = m;
                }
                
                mats[1] = p.SecondMaterial;
                r.sharedMaterials = mats;
                
            }
            else
            {
                    Renderer r = pivot.GetComponentInChildren<MeshFilter>().GetComponent<Renderer>();
                    Material[] mats = r.sharedMaterials;
                    
                    if (mats.Length == 2)
                    {
                        r.sharedMaterials = new Material[1] {mats[0]};
                    }
            }

        }
        foreach (Wheel w in axles.rearAxle.wheels)
        {
            Transform pivot = w.model;

            pivot.GetComponentInChildren<MeshFilter>().mesh = p.RearMesh;

            if (p.SecondMaterial != null)
            {
                Renderer r = pivot.GetComponentInChildren<MeshFilter>().GetComponent<Renderer>();
                Material[] mats = r.sharedMaterials;

                if (mats.Length == 1)
                {
                    Material[] m = new Material[2];
                    m[0] = mats[0];
                    mats = m;
                }
                mats[1] = p.SecondMaterial;
                r.sharedMaterials = mats;
            }
            else
            {
                Renderer r = pivot.GetComponentInChildren<MeshFilter>().GetComponent<Renderer>();
                Material[] mats = r.sharedMaterials;

                if (mats.Length == 2)
                {
                    r.sharedMaterials = new Material[1] { mats[0] };
                }
            }
        }

        foreach (Axle axle in axles.otherAxles)
        {
            foreach (Wheel w in axle.wheels)
            {
                Transform pivot = w.model;

                pivot.GetComponentInChildren<MeshFilter>().mesh = p.RearMesh;

                if (p.SecondMaterial != null)
                {
                    Renderer r = pivot.GetComponentInChildren<MeshFilter>().GetComponent<Renderer>();
                    Material[] mats = r.sharedMaterials;

                    if (mats.Length == 1)
                    {
                        Material[] m = new Material[2];
                        m[0] = mats[0];
                        mats = m;
                    }
                    mats[1] = p.SecondMaterial;
                    r.sharedMaterials = mats;
                }
                else
                {
                    Renderer r = pivot.GetComponentInChildren<MeshFilter>().GetComponent<Renderer>();
                    Material[] mats = r.sharedMaterials;

                    if (mats.Length == 2)
                    {
                        r.sharedMaterials = new Material[1] { mats[0] };
                    }
                }
            }
        }
        
    }

    public void SetPaint(PaintProperties p)
    {
        if (!p)
            return;

        for (int i = 0; i < PaintTargets.Length; i++)
        {
            Renderer r = PaintTargets[i];
            if (r)
            {
                // Slot 0 of each paint target gets the paint material, and the dirt value is
                // written to that shared material, so every renderer using it changes too.
                Material[] m = r.sharedMaterials;
                m[0] = p.Mat;
                m[0].SetFloat(_dirtid, _dirt);
                r.sharedMaterials = m;
            }
        }
        if(Aluminium)
        {
            Aluminium.SetFloat(_dirtid, _dirt);
        }
        if (Chrome)
        {
            // At dirt 0 the chrome reflection is black, and at dirt 1 it reaches the reflection
            // grey; 0.25 lands 75% of the way toward black.
            Chrome.SetColor(_reflectcolorid, Color.Lerp(SSTools.reflectiongrey, Color.black, 1-_dirt));
        }
    }

    /// <summary>
    /// Same dirt writes as SetPaint but keeps the current slot 0 materials.
    /// </summary>
    private void ApplyDirt()
    {
        for (int i = 0; i < PaintTargets.Length; i++)
        {
            Renderer r = PaintTargets[i];
            if (r)
            {
                Material[] m = r.sharedMaterials;
                m[0].SetFloat(_dirtid, _dirt);
                r.sharedMaterials = m;
            }
        }
        if (Aluminium)
        {
            Aluminium.SetFloat(_dirtid, _dirt);
        }
        if (Chrome)
        {
            Chrome.SetColor(_reflectcolorid, Color.Lerp(SSTools.reflectiongrey, Color.black, 1 - _dirt));
        }
    }

    /// <summary>
    /// accessories is indexed by the AccessoryType value and holds the chosen ID for each type. A
    /// chosen exhaust replaces the Exhausts list with its particle systems, inactive ones included.
    /// Chosen beacons become the alarm for the sound controller.
    /// </summary>
    public void SetAccessories(int[] accessories, bool cleanup=false)
    {
        foreach (AccessoryProperties ap in Accessories)
        {
            bool chosen = accessories[(int)ap.Type] == ap.ID;
            ap.Show(chosen);

            if (chosen)
            {
                if (ap.Type == AccessoryType.eExhaust)
                {
                    ParticleSystem[] psa = ap.gameObject.GetComponentsInChildren<ParticleSystem>(true);
                    Exhausts = new ParticleSystem[psa.Length];
                    for (int i=0; i<psa.Length; i++)
                    {
                        Exhausts[i] = psa[i];
                    }
                }
                if (ap.Type == AccessoryType.eBeacons)
                {
                    _beacons = ap.gameObject.GetComponent<AlarmBeacons>();
                    if (_beacons)
                        _beacons.Initialize();
                    SoundController sc = GetComponent<SoundController>();

                    if (sc)
                    {
                        sc.alarm = _beacons;
                    }
                }
            }
            else
            if(cleanup)
            {
                Destroy(ap.gameObject);
            }
        }
    }

    public bool ToggleHandBrake()
    {
        // Flips the latch between 0 and 1 and returns true when it is now on.
        _handbrake = (1 - _handbrake);
        return _handbrake > 0;
    }

    public bool SetHandBrake(bool set)
    {
        // Returns the state from before the change.
        bool current = _handbrake > 0;
        if(set)
            _handbrake = 1;
        else
            _handbrake = 0;
        return current;
    }

    public void EnableDriverInputs(bool enable)
    {
        _disableDriverInputs = !enable;
    }

    /// <summary>
    /// Each value from 0 to 1 maps to -0.3..+0.3 around the default seat position, so 0.5 leaves
    /// the axis unchanged and 1 moves it 0.3. The live camera follows only while the free-view
    /// script is active.
    /// </summary>
    public void AdjustSeat(float updown,float fwdbck, float leftright)
    {
        Transform seat = DrivingCameras[0];

        Vector3 pos = _defaultSeatPosition;
        _seatpos[0] = updown; _seatpos[1] = fwdbck; _seatpos[2] = leftright;
        pos.y += Mathf.Lerp(-0.3f, 0.3f, updown);
        pos.z += Mathf.Lerp(-0.3f, 0.3f, fwdbck);
        pos.x += Mathf.Lerp(-0.3f, 0.3f, leftright);

        seat.localPosition = pos;

        if (_MainCameraScript is CameraFreeView)
        {
            _MainCameraScript.transform.localPosition = seat.localPosition;
            _MainCameraScript.transform.localEulerAngles = seat.localEulerAngles;
        }
    }

    /// <summary>
    /// Applies the stored offsets the same way as AdjustSeat, without moving the live camera.
    /// </summary>
    void UpdateFirstPersonSeatPos()
    {
        Transform seat = DrivingCameras[0];
        
        Vector3 pos = _defaultSeatPosition;
        pos.y += Mathf.Lerp(-0.3f, 0.3f, _seatpos[0]);
        pos.z += Mathf.Lerp(-0.3f, 0.3f, _seatpos[1]);
        pos.x += Mathf.Lerp(-0.3f, 0.3f, _seatpos[2]);
        seat.localPosition = pos;
    }

    public void GetSeatAdjustments (out float updown,out float fwdbck,out float leftright)
    {
        updown = _seatpos[0];
        fwdbck = _seatpos[1];
        leftright = _seatpos[2];
    }
}
