/*
 * Runs one play session of driving a fire vehicle through a streamed world of cells. It wires the
 * HUD buttons, restores saved fires and vehicle state, waits for the world manager to report
 * ready, then spawns the player's vehicle and leaves the rest to button and event handlers. Fires
 * live in two dictionaries, active and extinguished; a one-second timer ages, expires and refills
 * them, and both are written back into GameData when the session ends. Paid services (fuel, tolls,
 * help, car wash, fire reports) send a request through the API manager and apply the reply's funds
 * and token in its callback. Funds and water take turns on one HUD spot, switched through a queue
 * that Update drains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class IWGameManager : CarGameManager
{
	/// <summary>
	/// A queued request to bring either the funds display (funds true) or the water display (funds
	/// false) on screen and then run callback; TickResourceUpdates takes these one at a time.
	/// </summary>
	private class ResourceUpdateData
	{
        public SSTools.Callback callback;
		public bool funds;
	}

    public PlayerInput[] PlayerInput;
    public GearboxType TestGearbox;
    public SSNotification Notification;
    public string TrafficLevel;
    /// <summary>
    /// Added to the SSTools.Seconds() clock to give an extinguished or burnt-out fire its
    /// ResetTime; once that time passes, OnFireUpdate resets the fire and drops it from the
    /// extinguished set.
    /// </summary>
    public int ResetTime = 86400;
    public FPSMovement FPSCharacter;

    protected float _gameStartTime;
    /// <summary>
    /// Object pools keyed by caller-chosen strings; CreateCacheObject takes from a key's list and
    /// ReleaseCacheObject puts deactivated objects back on it.
    /// </summary>
    protected Dictionary<string, BetterList<GameObject> > _objectCache = new Dictionary<string, BetterList<GameObject> >();
    protected Transform _spawnPoint;
    /// <summary>
    /// When true, the first cell change shows the depot's south exit arrow; any navigation that
    /// draws its own arrows clears it first.
    /// </summary>
    protected bool _spawnNavigate = true;
	protected vp_Timer _fadeInTimer;
    protected vp_Timer _fireUpdateTimer;
    protected vp_Timer _resourceTimer;
    protected bool _checkFuel = true;
    protected GameMenuHelper _gmh;
    protected VehicleInputManager _vim;
    protected IWManager _iw;
    protected bool _iwready;
    /// <summary>
    /// Burning fires keyed by fire number. BeginFireFight removes a fire while it is being fought,
    /// so OnFireUpdate neither ages nor expires it; it returns here only if the fight is left
    /// unfinished.
    /// </summary>
    protected Dictionary<int, FireObjectData> _activefires = new Dictionary<int, FireObjectData>();
    /// <summary>
    /// Fires that were put out or burnt out, keyed by number, each waiting for its ResetTime.
    /// </summary>
    protected Dictionary<int, FireObjectData> _exfires = new Dictionary<int, FireObjectData>();
    protected Dictionary<int, int> _containers = new Dictionary<int, int>();
    /// <summary>
    /// Depot item count at session start; the GPS view shows how many items have become available
    /// since then.
    /// </summary>
    protected int _depotItems;
    protected APIManager _api;
    protected Job _job;
    protected IWDirection _activeCellEntry;
    /// <summary>
    /// The fire being navigated to, or the first depot fire. While set, the GPS button does not
    /// pulse, and a due fire at max size stays active instead of burning out.
    /// </summary>
    protected FireObjectData _activefod;
    protected Stats _stats;
    private IWTollGate _iwTollGate;
    /// <summary>
    /// Clock value when the current fire fight began, used to work out ExtinguishTime; zero when no
    /// fight is running.
    /// </summary>
    private int _fstart;
    /// <summary>
    /// Depot items available when the fight began; the reward shows the difference to the count
    /// after the server reply.
    /// </summary>
    private int _fitems;
    /// <summary>
    /// Moment after which the GPS button starts to pulse if no fire is being navigated to.
    /// </summary>
    private float _inactiveTime;
    /// <summary>
    /// When a running GPS pulse is stopped; zero when no pulse is running.
    /// </summary>
    private float _notificationTime;
    /// <summary>
    /// Throttle for water display updates: the earliest next update time, paired with the last
    /// amount shown in _prevWaterAmount.
    /// </summary>
    private float _waterUpdateTime;
    private float _prevWaterAmount;
    /// <summary>
    /// Which resource is on screen: true for funds, false for water. Only UpdateCurrentResource
    /// changes it.
    /// </summary>
    private bool _resourcesFunds;
    private bool _resourceUpdateInProgress;
    /// <summary>
    /// The switch whose tweens are running, or null. While set, updates for either resource are
    /// queued instead of applied.
    /// </summary>
    private ResourceUpdateData _currentResourceUpdate;
    private BetterList<ResourceUpdateData> _resourceUpdates = new BetterList<ResourceUpdateData>();
    /// <summary>
    /// HUD objects the seat adjustment view hid while they were active, so only those are shown
    /// again afterwards.
    /// </summary>
    private Dictionary<GameObject, bool> _uistate = new Dictionary<GameObject, bool>();
    private vp_Timer _enableAdsTimer;

    /// <summary>
    /// Looks up the API manager singleton on first use and keeps it.
    /// </summary>
    public APIManager Api
    {
	    get
	    {
		    if (_api == null)
		    {
			    _api = APIManager.Instance;
		    }

		    return _api;
	    }
    }

    public VehicleInputManager VIM { get { return _vim; } }

    /// <summary>
    /// Creates one stats record on the active profile on first use, tagged with the vehicle id, and
    /// returns that same record afterwards, so play time, distance and fuel from StartExit all land
    /// in one entry.
    /// </summary>
    public Stats Stats
    {
	    get
	    {
		    if (_stats == null)
		    {
			    _stats = global::LocalPlayer.Instance().ActiveProfile.AddStats();
			    _stats.VehicleId = _local.VehicleID;
		    }

		    return _stats;
	    }
    }

    /// <summary>
    /// Runs once after Awake: builds input and HUD, restores fires from GameData, queues the first
    /// fire, and starts loading the world; the vehicle itself is spawned later by Update once the
    /// world is ready.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        var data = GameData;

		_iw = IWManager.Instance;
		_api = Api;
		_gameStartTime = Time.time;

        var joysticks = Input.GetJoystickNames();

        // A gamepad counts as present only when the first joystick name is non-empty. With one, a
        // hidden gamepad input object drives the vehicle and every on-screen input layout is
        // turned off; otherwise only the layout whose index equals InputMode stays active.
        if(joysticks.Length > 0 && joysticks[0].Length > 0){
            var gamepadGo = new GameObject("__gamepad__");
            gamepadGo.hideFlags = HideFlags.HideAndDontSave;
            _gamepadInput = gamepadGo.AddComponent<GamepadPlayerInput>();

            for(int i =0; i < PlayerInput.Length; i++){
                var pi = PlayerInput[i];
                pi.gameObject.SetActive(false);
            }
        }
        else{
            for(int i =0; i < PlayerInput.Length; i++){
                var pi = PlayerInput[i];
                pi.gameObject.SetActive((int)_local.InputMode == i);
            }
        }
        
        // Only non-low quality settings set the far clip plane here.
        if(_local.GameQuality != Quality.eLow){
            MainCamera.farClipPlane = 260.0f;
        }
        PerfStats.ShowStats = Globals.ShowFPS;
        PerfStats.StatsLabel.gameObject.SetActive(Globals.ShowFPS);

        _gmh = GameMenuHelper.Instance;
        if(_gmh != null){
            // In beta builds the dev mission button is rewired to toggle rain; outside beta it and
            // the debug label are hidden.
            if(Globals.Beta){
                _gmh.DevCompleteMission.onClick.Clear();
                _gmh.DevCompleteMission.onClick.Add(new EventDelegate(this.OnStartRain));
            }
            _gmh.DevCompleteMission.gameObject.SetActive(Globals.Beta);
            _gmh.Debug.gameObject.SetActive(Globals.Beta);
            _gmh.ExitButton.onClick.Add(new EventDelegate(this.OnExitButton));
            _gmh.QuitYes.onClick.Add(new EventDelegate(this.OnQuit_Yes));
            _gmh.QuitNo.onClick.Add(new EventDelegate(this.OnQuit_No));
            _gmh.DriverCamera.onClick.Add(new EventDelegate(this.ChangeCamera));
            _gmh.FuelBtn.onClick.Add(new EventDelegate(this.OnFuelStationBtn));
            _gmh.TollBtn.onClick.Add(new EventDelegate(this.OnTollGateBtn));
			_gmh.GPS.onClick.Add (new EventDelegate (this.OnOpenGPSBtn));
            _gmh.CruiseControl.onClick.Add(new EventDelegate(this.OnCruiseControl));
            _gmh.HelpButton.onClick.Add(new EventDelegate(this.OnHelp));
            _gmh.Wipers.onClick.Add(new EventDelegate(this.OnWipersButton));
            _gmh.Headlights.onClick.Add(new EventDelegate(this.ChangeHeadlights));
            _gmh.HeadlightBeam.onClick.Add(new EventDelegate(this.ChangeBeam));
            _gmh.MinimapBtn.onClick.Add(new EventDelegate(this.OnMinimap));
            _gmh.CarwashBtn.onClick.Add(new EventDelegate(this.OnCarwashBtn));
            _gmh.FireBtn.onClick.Add(new EventDelegate(this.OnFireBtn));
            _gmh.HydrantBtn.onClick.Add(new EventDelegate(this.OnWaterHydrantBtn));
            _gmh.BeaconsBtn.onClick.Add(new EventDelegate(this.OnBeaconsBtn));
            _gmh.DepotBtn.onClick.Add(new EventDelegate(this.OnDepotBtn));
            _gmh.ParkingBrake.onClick.Add(new EventDelegate(this.OnParkingBrake));
            _gmh.AdjustSeatBtn.onClick.Add(new EventDelegate(this.OnAdjustSeat));
        }

		// At start water is the shown resource, since _resourcesFunds defaults to false, so this
		// zero change queues a switch to the funds display and then writes the stored funds into
		// the label.
		UpdateFunds(0);

        OverlayManager.Instance.SetBlack();

        // Route, arrival, cell-change and next-target events from the world manager drive the
        // navigation arrows, the distance label and the saved spawn cell.
        _iw.OnPathUpdated += OnIWPathUpdated;

        _iw.OnTargetReached += OnIWTargetReached;

        _iw.OnCellChanged += OnIWCellChanged;

        _iw.OnNextTarget += OnIWNextTarget;

        IWClimate.Instance.RainCallback += OnRainStateChanged;

        // The climate stays disabled until OnIWReady sets the real day length and time.
        IWClimate.Instance.DayLength = 100001.0f;
        IWClimate.Instance.enabled = false;

        // Restores the fires StartLevelLoad saved, taking element 0 of each entry as the fire
        // number. Active fires whose FireTime has already passed and extinguished fires whose
        // ResetTime has passed are dropped; FodData is then cleared so it is read only once.
        if(data.FodData != null){
            var fodData = data.FodData;
            int ct = SSTools.Seconds();
            if(fodData.Contains("fires")){
                IList fires = fodData["fires"] as IList;
                foreach(object o in fires){
                    IList fireData = o as IList;
                    int key = Convert.ToInt32(fireData[0]);
                    var fod = GameData.GetFireObjectDataNum(key);
                    fod.Deserialize(fireData);
                    if(fod.FireTime > ct){
                        _activefires.Add(key, fod);
                    }
                }
            }
            if(fodData.Contains("exfires")){
                IList exfires = fodData["exfires"] as IList;
                foreach(object o in exfires){
                    IList fireData = o as IList;
                    int key = Convert.ToInt32(fireData[0]);
                    var fod = GameData.GetFireObjectDataNum(key);
                    fod.Deserialize(fireData);
                    if(fod.ResetTime > ct){
                        _exfires.Add(key, fod);
                    }
                }
            }
        }
        GameData.FodData = null;

        // In real gameplay the pending spawn id is the player's own vehicle; Update spawns it once
        // the world is ready and then sets it to -1.
        if (_local.RealGameplay) {
            LocalTestVehicle = _local.VehicleID;
        }
		var vi = GameData.GetVehicle(LocalTestVehicle);
        // A player with no fires put out, starting in the depot with nothing active, gets fire 356
        // at full size as a first target. FireTime is now + 300 + 30*Category + 30*FireLod; with
        // Category 1 and MaxLod 3 that is now + 420.
        if(_local.Fires == 0 && vi.InDepot && _activefires.Count == 0)
        {
            var fod = GameData.GetFireObjectDataNum(356);
            fod.FireLod = fod.MaxLod;
		    fod.FireTime = SSTools.Seconds() + 300 + 30 * fod.Category + fod.FireLod * 30;
		    _activefires.Add(356, fod);
            _activefod = fod;
            _spawnNavigate = true;
        }
        else{
            _spawnNavigate = false;
        }
        // Runs the fire pass once now; the pass then reschedules itself every second.
        OnFireUpdate();

        // The GPS button first pulses 30 seconds after start if no fire is being navigated to.
        _inactiveTime = Time.time + 30.0f;

        if(vi)
        {
            // Forced so even an empty tank is shown: a water amount of 0 equals the initial
            // _prevWaterAmount and would otherwise be skipped.
            UpdateWaterAmount(vi.Water, vi.WaterCapacity, true);
            IWClimate.Instance.SetState(vi.Snow, vi.Outside);
			// A vehicle with a saved WorldMap loads it from Assets/Maps; otherwise the world
			// manager's SavePath is loaded.
			string loadPath = _iw.SavePath;
			if(!string.IsNullOrEmpty(vi.WorldMap)){
				loadPath = "Assets/Maps/" + vi.WorldMap;
			}
            _iw.LoadWorld(loadPath);
        }

		_depotItems = GameData.AvailableItemCount(_local.Funds, _local.Fires);

        AchievementManager.Instance.UnlockCallback = OnAchievementUnlocked;

        // Starts the ten-second cycle that alternates funds and water on the HUD.
        _resourceTimer = vp_Timer.In(10.0f, OnResourceTimer, 1);
    }

    protected override void Awake()
    {
        base.Awake();

        // Outside real gameplay the session uses LocalTestVehicle as the player's vehicle id.
        if (!_local.RealGameplay) {
            _local.VehicleID = LocalTestVehicle;
        }
    }

    protected override void Update()
    {
	    base.Update();

        // LocalTestVehicle doubles as the pending spawn: it is cleared before spawning, so the
        // vehicle is created only once.
        if(_iwready && LocalTestVehicle != -1){
            int v = LocalTestVehicle;
            LocalTestVehicle = -1;
            SpawnLocalVehicle(v);
        }

        // Escape toggles the quit dialog: it closes it if open, otherwise opens it and pauses the
        // game.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if(_gmh.QuitConfirm.activeSelf)
                OnQuit_No();
            else
            {
                ShowQuitConfirm();
            }
        }

        // Polls the world manager until it is ready; while loading, the overlay shows a localized
        // label followed by the minimap's progress percentage.
        if(!_iwready)
        {
            _iwready = IWManager.Instance.IsReady();
            if(_iwready){
                OnIWReady();
            }
            else if(IWMinimap.Instance != null)
            {
                OverlayManager.Instance.SetText(LocalizationManager.instance.localizationMap["11816"] + IWMinimap.Instance.Progress + "%");
            }
        }

        // Warns once when the tank is empty and the vehicle has stopped (speed under 0.1) with no
        // overlay running. _checkFuel stays false until a help purchase adds fuel, and the help
        // handlers read it to tell whether this warning fired.
        if(_checkFuel && _vim && _vim.GetFuelLevel() == 0.0f && Mathf.Abs(_vim.Velocity) < 0.1f && !OverlayManager.Instance.IsPlaying())
        {
            _checkFuel = false;
            MessageManager.Instance.AddMessage("You have no fuel, call for help!", "Info", delegate() { OnHelp(); }, null);
        }

        // With no navigation target the GPS button pulses every 35 seconds, each pulse lasting 5
        // seconds; having a target keeps pushing the first pulse 30 seconds ahead.
        if(_activefod == null)
        {
            if(_inactiveTime < Time.time)
            {
                _inactiveTime = Time.time + 35;
                TweenColor tc = _gmh.GPS.GetComponent<TweenColor>();
                tc.style = UITweener.Style.PingPong;
                tc.PlayForward();
                _notificationTime = Time.time + 5;
            }
        }
        else{
            _inactiveTime = Time.time + 30.0f;
        }

        // Ends a running pulse by resetting the tween to its first frame and disabling it.
        if(_notificationTime > 0 && _notificationTime < Time.time)
        {
            _notificationTime = 0;
            TweenColor tc = _gmh.GPS.GetComponent<TweenColor>();
            tc.ResetToBeginning();
            tc.Sample(0.0f, true);
            tc.enabled = false;
        }

        // The network indicator shows when the API has waited over a second, or while N is held.
        _gmh.Network.SetActive(_api.WaitTime > 1.0f || Input.GetKey(KeyCode.N));

        // Drains the funds/water display queue, at most one request per frame.
        TickResourceUpdates();
    }

    /// <summary>
    /// Hooks scene loading so the additive traffic scene can be linked to this manager when it
    /// arrives.
    /// </summary>
    void OnEnable()
    {
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
    }

    void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Once the scene named in TrafficLevel loads, its traffic system asks NeedFreeRoad whether
        // to clear a road for the player.
        if(scene.name == TrafficLevel)
        {
            TrafficSystem ts = TrafficSystem.Instance();
            if(ts)
            {
                ts.SetClearRoadCallback(NeedFreeRoad);
            }
        }
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
    }

    void OnIWReady()
    {
        // Picks the spawn point, which also prepares the spawn cell in the world manager. The
        // vehicle spawns on the next Update, since Update checks for a pending spawn before it
        // polls readiness.
        PrepareGameplay();

        // Traffic is loaded additively only when it is enabled and a scene name is set.
        if(_local.Traffic && !string.IsNullOrEmpty(TrafficLevel))
            SceneManager.LoadSceneAsync(TrafficLevel, LoadSceneMode.Additive); 

        OverlayManager.Instance.SetText(string.Empty);

        // Time of day carried from the menu: the stored fraction plus real seconds elapsed divided
        // by DayLength, keeping only the fractional part. With TimeOfDay 0.9, 120 seconds elapsed
        // and DayLength 600, this is 0.9 + 0.2 = 1.1, giving 0.1.
        float now = _local.TimeOfDay + (Time.realtimeSinceStartup - _local.TimeStart)/_local.DayLength;
        now -= Mathf.FloorToInt(now);
        // Rain is allowed only in rain mode 0. DayNightType 0 runs the cycle at DayLength from the
        // carried time; types 1 and 2 set the fixed times 0.5 and 0.0 with a day length of 100001;
        // any other type keeps the carried time with that same length.
        IWClimate.Instance.CanRain = _local.RainMode == 0;
        IWClimate.Instance.DayLength = _local.DayNightType != 0 ? 100001 : _local.DayLength;

        if(_local.DayNightType == 0)
            IWClimate.Instance.SetTime(now);
        else if(_local.DayNightType == 1)
            IWClimate.Instance.SetTime(0.5f);
        else if(_local.DayNightType == 2)
            IWClimate.Instance.SetTime(0.0f);
        else
            IWClimate.Instance.SetTime(now);

        IWClimate.Instance.enabled = true;

        // Fades in after one second; the ad banner is shown once the fade finishes.
        _fadeInTimer = vp_Timer.In(1.0f, () => { OverlayManager.Instance.DoFadeIn(OnInitialFadeIn); }, 1);
    }

    /// <summary>
    /// Returns a pooled object for key, instantiating from prefab only when the pool is empty, then
    /// moves it to pos and rot and activates it. Callers return it with ReleaseCacheObject under
    /// the same key.
    /// </summary>
    public GameObject CreateCacheObject(string key, GameObject prefab, Vector3 pos, Quaternion rot)
    {
        if(!_objectCache.ContainsKey(key))
        {
            _objectCache.Add(key, new BetterList<GameObject>());
        }

        BetterList<GameObject> gol = _objectCache[key];
        if(gol.Count == 0)
        {
            gol.Add(Instantiate(prefab, pos, rot));
        }

        GameObject go = gol.Pop();
        go.transform.position = pos;
        go.transform.rotation = rot;
        go.SetActive(true);

        return go;
    }

    public void ReleaseCacheObject(string key, GameObject obj)
    {
        if(obj == null)
            return;

        // Deactivating and unparenting keep a pooled object hidden and detached from its last
        // parent; a null object is ignored.
        obj.SetActive(false);
        obj.transform.parent = null;

        if(!_objectCache.ContainsKey(key))
        {
            _objectCache.Add(key, new BetterList<GameObject>());
        }

        _objectCache[key].Add(obj);
    }

    /// <summary>
    /// args[0] is the cell and args[1] the waypoint the player is on. When the waypoint is an entry
    /// on a side that is also an exit of the cell, that side becomes the entry direction and is
    /// saved as SpawnCell in the form key, space, enum name, e.g. "3_5 IWEast", which ParseSpawn
    /// reads back.
    /// </summary>
    void OnIWCellChanged(object arg)
    {
        object[] args = (object[]) arg;
        IWCell prev = args[0] as IWCell;
        TrafficWaypoint tw = args[1] as TrafficWaypoint;
        string cellKey = prev.GetKey();

        VehicleProperties vi = GameData.GetVehicle(_local.VehicleID);
        if(prev.IsExit(IWDirection.IWEast) && prev.IsEastEntry(tw)){
            _activeCellEntry = IWDirection.IWEast;
            vi.SpawnCell = cellKey + " " + IWDirection.IWEast.ToString();
        }
        else if (prev.IsExit(IWDirection.IWWest) && prev.IsWestEntry(tw)){
            _activeCellEntry = IWDirection.IWWest;
            vi.SpawnCell = cellKey + " " + IWDirection.IWWest.ToString();
        }
        else if (prev.IsExit(IWDirection.IWNorth) && prev.IsNorthEntry(tw)){
            _activeCellEntry = IWDirection.IWNorth;
            vi.SpawnCell = cellKey + " " + IWDirection.IWNorth.ToString();
        }
        else if (prev.IsExit(IWDirection.IWSouth) && prev.IsSouthEntry(tw)){
            _activeCellEntry = IWDirection.IWSouth;
            vi.SpawnCell = cellKey + " " + IWDirection.IWSouth.ToString();
        }

        // The debug label shows the cell key, plus the sublevel name when the cell has one.
        if(_iw.Cells[prev.GetKey()].sublevel != null)
        {
            cellKey += " - " + _iw.Cells[prev.GetKey()].sublevel.Name;
        }
        GameMenuHelper.Instance.Debug.text = cellKey;

        // One-time hint after a depot start: the depot cell shows its south exit arrow.
        if(_spawnNavigate){
            _spawnNavigate = false;
            IWFireDepotCell fireDepot = prev as IWFireDepotCell;
            if(fireDepot){
                fireDepot.ShowDepotExitDirection(IWDirection.IWSouth);
            }
        }
    }

    void OnIWPathUpdated(object arg)
	{
	    // Remaining cells on the route are path.Count - pathidx - 1; with 10 cells at index 3 the
	    // label shows 6km.
	    IWManager.IWRouteData routeData = arg as IWManager.IWRouteData;
	    if(routeData != null)
	    {
	        SetTravelingDistance(routeData.path.Count - routeData.pathidx - 1);
	    }
    }

    /// <summary>
    /// args hold the destination, route, route index and item index. When the destination asset is
    /// a fuel station or fire depot, that cell's arrows are reset to show the entry side of the
    /// last path step; the distance label is hidden either way.
    /// </summary>
    void OnIWTargetReached(object arg)
    {
        object[] args = (object[]) arg;
        IWDestination dest = args[0] as IWDestination;
        IWManager.IWRouteData rd = args[1] as IWManager.IWRouteData;
        int routeidx = (int) args[2];
        int routeitemidx = (int) args[3];

        IWFuelStation fs = dest.Asset as IWFuelStation;
        if(fs != null)
        {
			IWFuelStationCell fc = fs.GetComponentInParent<IWFuelStationCell>();
			if(fc && rd != null && rd.path.Count > 0)
			{
				IWDirection entry = rd.path[rd.path.Count - 1].entry;
                fc.ResetDirectionArrows();
                fc.ShowFuelEntryDirection(entry);
			}
        }
        else{
            IWFireDepot fd = dest.Asset as IWFireDepot;
            if(fd != null)
            {
                IWFireDepotCell fdc = fd.GetComponentInParent<IWFireDepotCell>();
                if(fdc != null && rd != null && rd.path.Count > 0)
                {
                    IWDirection entry = rd.path[rd.path.Count - 1].entry;
                    fdc.ResetDirectionArrows();
                    fdc.ShowDepotEntryDirection(entry);
                }
            }
        }

        _gmh.RouteDistance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same arrow setup as OnIWTargetReached for the next destination, but the distance label stays
    /// visible.
    /// </summary>
    void OnIWNextTarget(object arg)
    {
        object[] args = (object[]) arg;
        IWDestination dest = args[0] as IWDestination;
        IWManager.IWRouteData rd = args[1] as IWManager.IWRouteData;

        IWFireDepot fd = dest.Asset as IWFireDepot;
        if(fd != null)
        {
            IWFireDepotCell fdc = fd.GetComponentInParent<IWFireDepotCell>();
            if(fdc != null && rd != null && rd.path.Count > 0)
            {
                IWDirection entry = rd.path[rd.path.Count-1].entry;
                fdc.ResetDirectionArrows();
                fdc.ShowDepotEntryDirection(entry);
            }
        }

        IWFuelStation fs = dest.Asset as IWFuelStation;
        if(fs != null)
        {
            IWFuelStationCell fc = fs.GetComponentInParent<IWFuelStationCell>();
            if(fc && rd != null && rd.path.Count > 0)
            {
                IWDirection entry = rd.path[rd.path.Count-1].entry;
                fc.ResetDirectionArrows();
                fc.ShowFuelEntryDirection(entry);
            }
        }
    }

    /// <summary>
    /// Looks up the spawn point for the pending vehicle id; GetSpawnPoint also sets the world shift
    /// and the entry direction.
    /// </summary>
    protected void PrepareGameplay(){

        _spawnPoint = GetSpawnPoint(LocalTestVehicle);
    }

    protected override float GetLowQualityCameraFarClip()
    {
        return 125.0f;
    }

	/// <summary>
	/// Applies a change only while funds are on screen and no switch is running; otherwise it
	/// queues a switch to funds that calls this again. Called from UpdateCurrentResource, that
	/// callback still sees _currentResourceUpdate set, so it queues once more; on a later tick the
	/// shown resource already matches and the change is applied directly.
	/// </summary>
	public void UpdateFunds(int change){
		if (_resourcesFunds && _currentResourceUpdate == null) {
			DoUpdateFunds (change);
        } else {
            UpdateResources(true, delegate {
                UpdateFunds(change);
            });
		}
	}

	/// <summary>
	/// Adds change to the stored funds, writes the total into the label and replays its scale
	/// tween.
	/// </summary>
	public void DoUpdateFunds(int change){
		_local.Funds += change;
		_gmh.Funds.text = _local.Funds.ToString();
		TweenScale ts = _gmh.Funds.GetComponent<TweenScale>();
		ts.ResetToBeginning();
		ts.PlayForward();
	}

	void OnInitialFadeIn()
	{
		if(_local.IsAds())
		{
			_local.Ads.ShowBanner(true);
		}
	}

    public void OnExitButton()
    {
        ShowQuitConfirm();
    }

    /// <summary>
    /// Opening the quit dialog pauses the SDK and stops time and audio; OnQuit_No, StartExit and
    /// OnAdjustSeat restore time and audio.
    /// </summary>
    protected void ShowQuitConfirm()
    {
        _gmh.QuitConfirm.SetActive(true);
        UnityCallSDK.Instance.Pause();
        Time.timeScale = 0;
        AudioListener.pause = true;
    }

	/// <summary>
	/// Leaves the session with the vehicle marked outside the depot, so StartLevelLoad saves its
	/// position and state. The body is made kinematic first, which stops physics from moving it.
	/// </summary>
	public void OnQuit_Yes()
	{
        _vim.GetComponent<Rigidbody>().isKinematic = true;
        VehicleProperties vi = GameData.GetVehicle(_local.VehicleID);
        vi.InDepot = false;
        StartExit();
	}

    /// <summary>
    /// Adds play time, distance and fuel to Stats, closes the dialog, restores time and audio, then
    /// fades out into StartLevelLoad.
    /// </summary>
    void StartExit()
    {
        if(_local.IsAds())
        {
            _local.Ads.ShowBanner(false);
        }

        this.Stats.PlayTime = Mathf.RoundToInt(Time.time - _gameStartTime);
        this.Stats.Distance += _vim.TravelDistance;
        this.Stats.Fuel += _vim.GetFuelConsumed();

        _local.LoadAdOnLevelLoad = true;
        _gmh.QuitConfirm.SetActive(false);
        Time.timeScale = 1;
        AudioListener.pause = false;
        OverlayManager.Instance.DoFadeOut(StartLevelLoad);
    }

    public void OnQuit_No()
    {
        if(_local.IsAds())
        {
            _local.Ads.ShowBanner(true);
        }
        
        _gmh.QuitConfirm.SetActive(false);
        Time.timeScale = 1;
        AudioListener.pause = false;
    }

    /// <summary>
    /// Saves the drive camera, fuel and game data, then quits the application behind an overlay
    /// cycle.
    /// </summary>
    public void OnQuitApp()
    {
        if(_local.IsAds())
        {
            _local.Ads.ShowBanner(false);
        }
        _gmh.QuitConfirm.SetActive(false);

        if(_vim != null){
            _local.DriveCam = _vim.ActiveCamera;
            VehicleProperties vi = GameData.GetVehicle(_local.VehicleID);
            vi.Fuel = _vim.GetFuelLevel();
        }
        _local.Save(GameData);
        OverlayManager.Instance.DoCycle(() => { Application.Quit(); });
    }

	/// <summary>
	/// Writes what the next start needs into GameData, saves it, and loads the loader scene with
	/// the menu as the next level. For a vehicle outside the depot, a ray cast 20 units down on
	/// layer mask 4096 finds the cell below, and the world origin moves there before the state is
	/// serialized. SpawnCell is replaced by the bare cell key only when its key differs from that
	/// cell, so a same-cell entry suffix survives.
	/// </summary>
	void StartLevelLoad()
	{
        if(_vim != null)
        {
            VehicleProperties vi = GameData.GetVehicle(_local.VehicleID);
            if(!vi.InDepot)
            {
                RaycastHit hit;
                if(Physics.Raycast(_vim.transform.position, Vector3.down, out hit, 20.0f, 4096))
                {
                    IWCell cell = hit.collider.GetComponentInParent<IWCell>();
                    UpdateWorldOrigin(cell);
                    vi.State = _vim.SerializeState();
                    if(cell != null && !string.IsNullOrEmpty(vi.SpawnCell) && !vi.SpawnCell.StartsWith(cell.GetKey()))
                    {
                        vi.SpawnCell = cell.GetKey();
                    }
                }
                else {
                    vi.State = new Dictionary<string, object>();
                }
            }
            else {
                vi.State = new Dictionary<string, object>();
            }
			_local.DriveCam = _vim.ActiveCamera;
            vi.SetClimate(IWClimate.Instance.Snow, IWClimate.Instance.Outside);
            vi.WorldMap = _iw.MapName;
            vi.Fuel = _vim.GetFuelLevel();
            vi.Mileage += this.Stats.Distance;
            vi.Dirt = _vim.Dirt;
            vi.Water = _vim.Water;
            vi.Suppressant = _vim.Suppressant;
        }

        // Fires are saved as two lists under "fires" and "exfires", each item from
        // FireObjectData.Serialize; Start reads them back taking element 0 as the fire number.
        Dictionary<string, object> fodData = new Dictionary<string, object>();
        IList firelist = new List<object>();
        foreach(FireObjectData fod in _activefires.Values)
        {
            firelist.Add(fod.Serialize());
        }
        fodData.Add("fires", firelist);
        firelist = new List<object>();
        foreach(FireObjectData fod in _exfires.Values)
        {
            firelist.Add(fod.Serialize());
        }
        fodData.Add("exfires", firelist);
        
        GameData.FodData = fodData;
        _local.Save(GameData);

        Globals.NextLevelName = "menu";
        SceneManager.LoadScene("LevelLoader");
	}

    /// <summary>
    /// Chooses the spawn cell: the profile's Spawn in the depot, the vehicle's SpawnCell otherwise,
    /// falling back to Spawn (and storing it) when empty. A parsed cell and entry go to
    /// InitializeSpawn, and an unparsable value falls back to cell 0_0 with no entry. A non-zero
    /// world shift goes to the minimap, and a depot start returns the depot cell's own spawn
    /// transform.
    /// </summary>
    protected override Transform GetSpawnPoint(int vehicleid)
    {
        Vector3 shift = Vector3.zero;
        VehicleProperties vi = GameData.GetVehicle(vehicleid);
        string spawncell;

        if(vi.InDepot){
            spawncell = _local.Spawn;
        }
        else{
            spawncell = vi.SpawnCell;
        }
        if(string.IsNullOrEmpty(spawncell))
        {
            vi.SpawnCell = _local.Spawn;
            spawncell = vi.SpawnCell;
        }
        string cell;
        IWDirection entry;
		if(ParseSpawn(spawncell, out cell, out entry)){
            _activeCellEntry = entry;
			shift = IWManager.Instance.InitializeSpawn(cell, entry);
		}
		else{
            shift = IWManager.Instance.InitializeSpawn("0_0", IWDirection.IWNone);
        }

        if(shift != Vector3.zero){
            IWMinimap.Instance.SetMapShift(shift);
        }

        if(vi.InDepot)
        {
            var spawnedcell = _iw.Cells[cell].cell as IWFireDepotCell;
            if(spawnedcell){
                return spawnedcell.Spawn;
            }
        }

        return IWManager.Instance.SpawnPoint;
    }

    /// <summary>
    /// Splits on spaces: the first part is the cell key, and the second picks a direction by
    /// substring, so "IWEast" and "East" both give IWEast. "3_5 IWEast" yields cell 3_5 and IWEast;
    /// "3_5" yields IWNone. Returns false only for null or empty input.
    /// </summary>
    protected bool ParseSpawn(string spawn, out string cell, out IWDirection entry)
    {
        cell = null;
        entry = IWDirection.IWNone;

        if(!string.IsNullOrEmpty(spawn))
        {
            string[] splspawn = spawn.Split(' ');
            cell = splspawn[0];
            if(splspawn.Length > 1){
                if(splspawn[1].IndexOf("East") >= 0)
                    entry = IWDirection.IWEast;
                else if(splspawn[1].IndexOf("West") >= 0)
                    entry = IWDirection.IWWest;
                else if(splspawn[1].IndexOf("North") >= 0)
                    entry = IWDirection.IWNorth;
                else if(splspawn[1].IndexOf("South") >= 0)
                    entry = IWDirection.IWSouth;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// After the base spawn, adds the player component, picks the gamepad or on-screen input, and
    /// uses the test gearbox outside real gameplay. A depot start clears the saved state before it
    /// is deserialized, and the state is applied before Initialize.
    /// </summary>
    protected override void SpawnLocalVehicle(int vehicleID)
	{
		base.SpawnLocalVehicle(vehicleID);

		IWPlayer player = NGUITools.AddMissingComponent<IWPlayer> (_localVehicle);
		Drivetrain dt = _localVehicle.GetComponent<Drivetrain> ();
		Axles axles = _localVehicle.GetComponent<Axles> ();
		_vim = _localVehicle.GetComponent<VehicleInputManager>();

		GameMenuHelper.Instance.CameraName.text = string.Format ("{0}", _local.DriveCam + 1);

		PlayerInput pi = IsGamepad() ? _gamepadInput : PlayerInput[(int)_local.InputMode];
		GearboxType gt = _local.Gearbox;
        if(!_local.RealGameplay){
            gt = TestGearbox;
        }

		VehicleProperties vi = GameData.GetVehicle(vehicleID);
		if(vi.InDepot){
            vi.State = new Dictionary<string, object>();
		}
		_vim.DeserializeState(vi.State);
		_vim.Initialize(vi, pi, _local.DriveCam, (int)gt);

		_iw.InitializePlayer (player);
        _vim.Waypoint = player.Waypoint;

        // An empty water tank starts navigation to the depot and cancels the depot exit hint.
        if(vi.Water == 0.0f){
            OnNavigateToDepot();
            _spawnNavigate = false;
        }

        // At night the headlight toggle is called once at spawn.
        if(IWClimate.Instance.Night){
            ChangeHeadlights();
        }
	}

	/// <summary>
	/// Accepts asset data whose custom CargoCenter list has more than three items and whose third
	/// item converts to 1; anything else, including other argument types, returns false.
	/// </summary>
	private bool FilterLightCargoCenters(object arg)
	{
		IWAssetData iad = arg as IWAssetData;
		if(iad != null)
		{
			var custom = iad.custom as IDictionary;
			if(custom != null && custom.Contains("CargoCenter"))
			{
				var list = custom["CargoCenter"] as IList;
				if(list.Count > 3)
				{
					return Convert.ToInt32(list[2]) == 1;
				}
			}
		}
		return false;
	}

    /// <summary>
    /// Camera labels show the zero-based camera index plus one.
    /// </summary>
    public void ChangeCamera()
    {
        if(_vim)
        {
            int camIdx = _vim.ChangeCamera();

            GameMenuHelper.Instance.CameraName.text = string.Format("{0}", camIdx + 1);
        }
    }

    public void UpdateUICamera(){
        GameMenuHelper.Instance.CameraName.text = string.Format("{0}", _vim.GetActiveCamera() + 1);
    }

    /// <summary>
    /// Lights on turn the button green and show the beam button; lights off turn it white and hide
    /// the beam button.
    /// </summary>
    public void ChangeHeadlights()
    {
        if(_localVehicle)
        {
            bool active = _vim.ChangeHeadlights();
            if(active)
            {
                GameMenuHelper.Instance.Headlights.defaultColor = Color.green;
                _gmh.HeadlightBeam.gameObject.SetActive(true);
            }
            else
            {
                GameMenuHelper.Instance.Headlights.defaultColor = Color.white;
                _gmh.HeadlightBeam.gameObject.SetActive(false);
            }
        }
    }

    public void ChangeBeam()
    {
        if(!_vim)
        {
            return;
        }

        // The label shows one of two strings: the first for beam mode 0, the second for any other
        // mode.
        int bm = _vim.ChangeBeam();
        WidgetHelper wh = _gmh.HeadlightBeam.GetComponent<WidgetHelper>();
        (wh.Widgets[0] as UILabel).text = bm == 0 ? "低" : "高";
    }

    /// <summary>
    /// Toggles the camera label's grandparent, which holds the whole camera control.
    /// </summary>
    public void ShowDriverCamera(bool show)
    {
        GameMenuHelper.Instance.CameraName.cachedTransform.parent.parent.gameObject.SetActive(show);
    }

    public override TrafficWaypoint GetPlayerVehicleWaypoint()
    {
        if(_vim)
        {
            return _vim.Waypoint;
        }

        return null;
    }

    /// <summary>
    /// Moves the world origin to cell c, or to the player's cell by default; with neither, nothing
    /// happens. When the world actually shifts, traffic is cleared, the vehicle and a free main
    /// camera move by the same offset, the vehicle's distance reference is reset, and the minimap
    /// and vehicle are told of the shift. A camera parented under the vehicle already follows its
    /// transform, so only a free camera is moved.
    /// </summary>
    void UpdateWorldOrigin(IWCell c = null)
    {
        if(c == null) c = IWPlayer.Instance.Cell;
        if(c == null) return;
        Vector3 shift = _iw.SetWorldOrigin(c.X, c.Y);
        if(shift != Vector3.zero)
        {
			TrafficSystem ts = TrafficSystem.Instance();
			if(ts != null){
				ts.Clear();
			}

            Vector3 pos = _vim.transform.position;
            _vim.transform.position = pos + shift;
            _vim.ResetDistancePosition();
            if(MainCamera.transform.parent == null)
            {
                pos = MainCamera.transform.position;
                MainCamera.transform.position = pos + shift;
            }
            IWMinimap.Instance.SetMapShift(shift);
            _vim.OnMapShift(shift);
        }
    }

    /// <summary>
    /// The destination is x_y, so "12_7" gives x 12 and y 7. A route from the player's cell to any
    /// side of it is searched; only a non-empty route sets arrows and distance and ends the spawn
    /// hint.
    /// </summary>
    void NavigateToJobDestination(string destination)
    {
        int cidx = destination.IndexOf("_");
        int x = Convert.ToInt32(destination.Substring(0, cidx));
        int y = Convert.ToInt32(destination.Substring(cidx+1));

        var rd = _iw.FindRouteToTarget(x, y, IWDirection.IWNorth | IWDirection.IWSouth | IWDirection.IWWest | IWDirection.IWEast, IWDestinationType.IWDestination3, IWPlayer.Instance.Cell);
        if (rd != null && rd.path.Count > 0)
        {
            _iw.HideDirectionArrows();
            ShowStartDirectionArrows(rd);
            SetTravelingDistance(rd.path.Count - 1);
            _spawnNavigate = false;
        }
    }

    /// <summary>
    /// Shows the cell count with a km suffix and replays the scale tween; a negative count hides
    /// the label.
    /// </summary>
    void SetTravelingDistance(int cells)
    {
        if (cells >= 0)
        {
            _gmh.RouteDistance.text = cells.ToString() + "km";
            TweenScale ts = _gmh.RouteDistance.GetComponent<TweenScale>();
            if(ts != null)
            {
                ts.ResetToBeginning();
                ts.PlayForward();
            }
        }
        _gmh.RouteDistance.gameObject.SetActive(cells >= 0);
    }

	/// <summary>
	/// funds true pays with money; false is the reward path after an ad. The reply goes to
	/// OnBuyFuelComplete.
	/// </summary>
	public void BuyFuel(bool funds, int amount){
		Dictionary<string, object> req = new Dictionary<string, object>();
		req.Add ("id", _local.ActiveProfile.ID);
		req.Add("vehicleid", _local.VehicleID);
		req.Add ("funds", funds);
		req.Add ("amount", amount);
		Api.SendRequest("/buyfuel/", req, OnBuyFuelComplete);
	}

	/// <summary>
	/// The reply carries the new funds total and an amount, so the funds change is total minus
	/// current funds. The amount is divided by 1000 before it is added as fuel: 45000 adds 45.
	/// </summary>
	private void OnBuyFuelComplete(APIResponse r){
		if (r.IsResponseSuccess ()) {

			int funds = SSTools.GetDictInt("funds", r.Dict);
			int amount = SSTools.GetDictInt("amount", r.Dict);
			UpdateFunds(funds - _local.Funds);
			_vim.AddFuel (amount / 1000.0f);
            AchievementManager.Instance.SetProgress("fuel", true);
            Notification.Add(LocalizationManager.instance.localizationMap["Fuel added!"], true);
		} else if (r.Error == "errNoFunds") {
            Notification.Add(LocalizationManager.instance.localizationMap["Not enough money!"], true);
		} else {
			HandleResponseError (r);
		}
	}

    /// <summary>
    /// Session errors offer a restart that clears the token and exits; an HTTP error offers Retry,
    /// which resends the same url, data, callback and context; any other error is shown as its raw
    /// text.
    /// </summary>
    private void HandleResponseError(APIResponse r)
    {
        if (r.Error == "errNoProfile" || r.Error == "errNoProfileLoaded" || r.Error == "errToken"){
            MessageManager.Instance.AddMessage ("Your session has expired!\nLet's restart the game.", "Error", RestartGameCallback, null); 
        }
        else if (r.Error == "HTTP Error") {
            APIRequest req = r.Request;
            MessageManager.Instance.AddMessage ("Please check your Internet connection!", "Error", delegate() { _api.SendRequest (req.Url, req.Data, r.Callback, r.Context); }, "Retry"); 
        }
        else {
            Notification.Add (r.Error, true);
        }
    }

    void RestartGameCallback()
    {
		_local.Token = string.Empty;
		OnQuit_Yes ();
    }

	/// <summary>
	/// Before opening the GPS list, each active fire's LastGPSDistance becomes the route length
	/// from the player minus one; a fire with no route keeps its previous value. The list also gets
	/// the count of depot items unlocked since the session began.
	/// </summary>
	void OnOpenGPSBtn()
    {

        TrafficWaypoint curWP = IWPlayer.Instance.Waypoint;
        List<FireObjectData> fires = new List<FireObjectData>();
        foreach(FireObjectData fod in _activefires.Values)
        {
            var route = _iw.FindRouteToCell(fod.X, fod.Y, fod.AccessFrom, curWP, IWDestinationType.IWDestination1, false);
            if(route != null && route.path != null)
            {
                fod.LastGPSDistance = route.path.Count - 1;
            }
            fires.Add(fod);
        }

        _gmh.SimpleGPS.Show(fires.ToArray(), GameData.AvailableItemCount(_local.Funds, _local.Fires) - _depotItems);
    }

    /// <summary>
    /// Finds one route to a fuel station, makes it the world manager's route and shows its start
    /// arrows and distance; with none found, a notice is shown instead.
    /// </summary>
    public void OnNavigateToFuel()
    {
        IWPlayer player = IWPlayer.Instance;
        _iw.HideDirectionArrows();
		IWManager.IWRouteData[] routes = _iw.FindDestinationRoute(player.Cell, player.Waypoint, IWDestinationType.IWDestination4, 1);
        if(routes != null && routes.Length > 0 && routes[0].path != null)
        {
			_spawnNavigate = false;
			_iw.SetRoute(routes[0]);
            ShowStartDirectionArrows(routes[0]);
            SetTravelingDistance(routes[0].path.Count - 1);
        }
        else
        {
            Notification.Add(LocalizationManager.instance.localizationMap["Unable to find path to fuel station!"], true);
        }
    }

    /// <summary>
    /// Unlike fuel and depot navigation, this does not set the world route. On success the fire
    /// becomes _activefod, which stops the GPS pulse and keeps the fire from burning out.
    /// </summary>
    public void OnNavigateToFire(FireObjectData fod)
    {
        var rd = _iw.FindRouteToCell(fod.X, fod.Y, fod.AccessFrom, IWPlayer.Instance.Waypoint, IWDestinationType.IWDestination1, true);
        if(rd != null && rd.path != null){
            _iw.HideDirectionArrows();
            ShowStartDirectionArrows(rd);
            SetTravelingDistance(rd.path.Count - 1);
            _activefod = fod;
        }
    }

    public void OnNavigateToDepot()
    {
        IWPlayer player = IWPlayer.Instance;
        _iw.HideDirectionArrows();
		IWManager.IWRouteData[] routes = _iw.FindDestinationRoute(player.Cell, player.Waypoint, IWDestinationType.IWDestination3, 1);
		if(routes != null && routes.Length > 0 && routes[0].path != null)
        {
			_spawnNavigate = false;
			_iw.SetRoute(routes[0]);
            ShowStartDirectionArrows(routes[0]);
            SetTravelingDistance(routes[0].path.Count - 1);
        }
        else
        {
            Notification.Add(LocalizationManager.instance.localizationMap["Unable to find path to fire depot!"], true);
        }
    }

    /// <summary>
    /// In a fuel station cell on a fuel route, or a depot cell on a depot route, that cell's own
    /// arrows are used: the exit arrow when the route leaves the cell, or the entry arrow when the
    /// route has a single cell. Elsewhere the cell shows a plain arrow from the entry side to the
    /// first exit.
    /// </summary>
    void ShowStartDirectionArrows(IWManager.IWRouteData rd)
    {
        if(rd.path.Count == 0){
            return;
        }

        IWCell c = IWPlayer.Instance.Cell;
        IWFuelStationCell fuels = c as IWFuelStationCell;
        IWDirection exit = rd.path[0].exit;
        if(fuels && rd.type == IWDestinationType.IWDestination4){
            fuels.ResetDirectionArrows();
            if(rd.path.Count > 1){
                fuels.ShowFuelExitDirection(exit);
            }
            else{
                fuels.ShowFuelEntryDirection(_activeCellEntry);
            }
        }
        else{
            IWFireDepotCell depot = c as IWFireDepotCell;
            if(depot && rd.type == IWDestinationType.IWDestination3){
                depot.ResetDirectionArrows();
                if(rd.path.Count > 1){
                    depot.ShowDepotExitDirection(exit);
                }
                else{
                    depot.ShowDepotEntryDirection(_activeCellEntry);
                }
            }
            else{
                c.ShowDirectionArrow(_activeCellEntry, exit);
            }
        }
    }

	/// <summary>
	/// The minimap toggles only once the world is ready, and its button is blue while the map is
	/// visible.
	/// </summary>
	void OnMinimap()
	{
		if(!_iwready){
			return;
		}

		IWMinimap mm = IWMinimap.Instance;
		mm.Show(!mm.IsVisible());
		_gmh.MinimapBtn.defaultColor = mm.IsVisible() ? Color.blue : Color.white;
	}

    /// <summary>
    /// Suspends NPCs only in the player's current cell; ResumeNPCs does the same for resuming.
    /// </summary>
    public void SuspendNPCs()
    {
        if(IWPlayer.Instance)
        {
            IWPlayer player = IWPlayer.Instance;
            if(player.Cell != null)
            {
                player.Cell.SuspendNPCs();
            }
        }
    }

    public void ResumeNPCs()
    {
        if(IWPlayer.Instance)
        {
            IWPlayer player = IWPlayer.Instance;
            if(player.Cell != null)
            {
                player.Cell.ResumeNPCs();
            }
        }
    }

    /// <summary>
    /// The fuel button is offered only for vehicles that have fuel tanks.
    /// </summary>
    public override void OnFuelStation(bool entered)
    {
        Drivetrain drivetrain = _localVehicle.GetComponent<Drivetrain>();
        if(drivetrain.fuelTanks.Length > 0)
            _gmh.FuelBtn.gameObject.SetActive(entered);
    }

    /// <summary>
    /// Remembers the gate whose zone was entered, so the toll callbacks act on it.
    /// </summary>
    public override void OnTollGate(bool entered, IWTollGate tg)
    {
        _gmh.TollBtn.gameObject.SetActive(entered);
        _iwTollGate = tg;
    }

    /// <summary>
    /// Requires drivetrain velo of at most 1. The camera script stays off while the toll dialog is
    /// up, and each toll callback turns it back on.
    /// </summary>
    public void OnTollGateBtn()
    {
        Drivetrain drivetrain = _localVehicle.GetComponent<Drivetrain>();
        if(drivetrain.velo > 1.0f)
        {
            Notification.Add(LocalizationManager.instance.localizationMap["You have to Stop!"], true);
            return;
        }

        _vim.CameraScript.enabled = false;

        OverlayManager.Instance.DoCycle(delegate() {
            UpdateWorldOrigin(null);
            _gmh.Toll.Show(_local.AdValue, _iwTollGate, _local.Ads.IsRewardedVideoReady(), OnBuyTollCallback, OnAdsTollCallback, OnCancelTollCallback);
        }, null);
    }
		
	/// <summary>
	/// The price is AdValue times the gate's PriceInAdValue; with 50 and 3 the request asks for
	/// 150.
	/// </summary>
	void OnBuyTollCallback()
	{
		_vim.CameraScript.enabled = true;
		Dictionary<string, object> req = new Dictionary<string, object>();
		req.Add ("id", _local.ActiveProfile.ID);
		req.Add ("token", _local.Token);
		req.Add ("amount", _local.AdValue * _iwTollGate.PriceInAdValue);
		_api.SendRequest ("/pay/", req, OnPayTollCompleted);
	}

	/// <summary>
	/// Ad path: after the rewarded video, an /ad/ request with consume true pays the toll.
	/// </summary>
	void OnAdsTollCallback()
	{
		_vim.CameraScript.enabled = true;
		_local.Ads.ShowRewardedVideo (delegate() {
			Dictionary<string, object> req = new Dictionary<string, object> ();
			req.Add ("id", _local.ActiveProfile.ID);
			req.Add ("token", _local.Token);
			req.Add ("consume", true);
			_api.SendRequest ("/ad/", req, OnAdTollCompleted);
		});
	}

	/// <summary>
	/// Success refreshes the token, opens the gate, hides the toll button, and gives a ferry ticket
	/// when the gate is a ferry.
	/// </summary>
	void OnAdTollCompleted(APIResponse r)
	{
		if (r.IsResponseSuccess ()) {
			_local.Token = SSTools.GetDictString("token", r.Dict);
            if(_iwTollGate)
            {
                _iwTollGate.Open();
                _gmh.TollBtn.gameObject.SetActive(false);
                if(_iwTollGate.Ferry){
                    ActivateFerry();
                }
            }
		} else {
            HandleResponseError(r);
        }
	}

	void OnCancelTollCallback()
	{
		_vim.CameraScript.enabled = true;
	}

	/// <summary>
	/// Same as OnAdTollCompleted, and additionally applies the reply's funds total as a change.
	/// </summary>
	void OnPayTollCompleted(APIResponse r)
	{
		if(r.IsResponseSuccess()) {
			_local.Token = SSTools.GetDictString("token", r.Dict);
			UpdateFunds(SSTools.GetDictInt("funds", r.Dict) - _local.Funds);
            if(_iwTollGate)
            {
                _iwTollGate.Open();
                _gmh.TollBtn.gameObject.SetActive(false);
                if(_iwTollGate.Ferry){
                    ActivateFerry();
                }
            }
		} else if (r.Error == "errNoFunds") {
			Notification.Add (LocalizationManager.instance.localizationMap["Not enough money!"], true);
		} else {
            HandleResponseError(r);
        }
	}

    void ActivateFerry()
    {
        VehicleProperties vi = GameData.GetVehicle(_local.VehicleID);
        vi.Ticket = true;
    }

    /// <summary>
    /// Requires drivetrain velo of at most 1. A current route to a fuel station is cleared once
    /// this button is used, and the purchase dialog reads the first tank's capacity and current
    /// fuel.
    /// </summary>
    public void OnFuelStationBtn()
    {
        Drivetrain drivetrain = _localVehicle.GetComponent<Drivetrain>();
        if(drivetrain.velo > 1.0f){
            Notification.Add(LocalizationManager.instance.localizationMap["You have to Stop!"], true);
            return;
        }

		IWManager.IWRouteData routeData = _iw.RouteTarget;
		if(routeData != null && routeData.type == IWDestinationType.IWDestination4){
	        _iw.ClearRoute();
			_iw.HideDirectionArrows();
		}

        if(drivetrain.fuelTanks.Length > 0)
        {
            _vim.CameraScript.enabled = false;
            FuelTank ft = drivetrain.fuelTanks[0];
            OverlayManager.Instance.DoCycle(delegate () {
                UpdateWorldOrigin(null);
                VehicleProperties vi = GameData.GetVehicle(_local.VehicleID);

                _gmh.BuyFuel.Show(ft.tankCapacity, ft.currentFuel, _local.FuelPrice, _local.AdValue, _local.Ads.IsRewardedVideoReady(), OnBuyFuelCallback, OnAdsFuelCallback, OnCancelFuelCallback);
            }, null);
        }
    }

    /// <summary>
    /// args carries the amount chosen in the dialog as an int.
    /// </summary>
    void OnBuyFuelCallback(object args)
    {
        _vim.CameraScript.enabled = true;
        this.BuyFuel(true, (int)args);
    }

    void OnAdsFuelCallback(object args)
    {
        _vim.CameraScript.enabled = true;

        _local.Ads.ShowRewardedVideo (delegate() {
            this.BuyFuel(false, (int)args);
        });
    }

    void OnCancelFuelCallback()
    {
        _vim.CameraScript.enabled = true;
    }

    /// <summary>
    /// arg is the new cruise control state; the button is blue while it is on.
    /// </summary>
    void CruiseCallaback(object arg)
    {
        bool enabled = (bool) arg;
        _gmh.CruiseControl.defaultColor = enabled ? Color.blue : Color.white;
    }

    public void OnCruiseControl()
    {
        if(_localVehicle == null)
        {
            return;
        }

        _vim.SetCruiseControl(CruiseCallaback);
    }

    /// <summary>
    /// Hides the banner, then behind an overlay cycle closes the quit dialog, saves the vehicle
    /// state if ground lies within 20 units below (an empty state otherwise), recenters the world
    /// and opens the help dialog.
    /// </summary>
    public void OnHelp()
    {
        if(_local.IsAds())
        {
            _local.Ads.ShowBanner(false);
        }
        OverlayManager.Instance.DoCycle(delegate () {
            _gmh.QuitConfirm.SetActive(false);
            VehicleProperties vi = GameData.GetVehicle(_local.VehicleID);
            bool inside = Physics.Raycast(_vim.transform.position, Vector3.down, 20.0f, 4096);
            UpdateWorldOrigin(null);

            if(inside){
                vi.State = _vim.SerializeState();
            }
            else {
                vi.State = new Dictionary<string, object>();
            }

            _gmh.Help.Show(_local.AdValue, _local.Ads.IsRewardedVideoReady(), OnHelpPay, OnHelpAd, OnHelpCancel);
        }, null);
    }

    void OnHelpPay()
    {
        _vim.CameraScript.enabled = true;
        Dictionary<string, object> req = new Dictionary<string, object>();
        req.Add ("id", _local.ActiveProfile.ID);
        req.Add ("token", _local.Token);
		req.Add ("amount", _local.AdValue);
        _api.SendRequest ("/pay/", req, OnHelpPayCompleted);
    }

    /// <summary>
    /// On success, while _checkFuel is still true (the empty-tank warning never fired), the vehicle
    /// is put back on a road entry and given 20 fuel; otherwise it only gets 20 fuel and the
    /// warning is re-armed. OnQuit_No then restores time and audio, and the second delegate applies
    /// the reply's funds total.
    /// </summary>
    void OnHelpPayCompleted(APIResponse r)
    {
        if(r.IsResponseSuccess()) {
			_local.Token = SSTools.GetDictString("token", r.Dict);
            OverlayManager.Instance.DoCycle(delegate () {
                if(_checkFuel){
                    HelpResetVehicle();
                    _vim.AddFuel (20.0f);
                }else{
                    _vim.AddFuel (20.0f);
                    _checkFuel = true;
                }
                OnQuit_No();
            }, delegate () {
                UpdateFunds(SSTools.GetDictInt("funds", r.Dict) - _local.Funds);
                if(_local.IsAds()){
                    _local.Ads.ShowBanner(true);
                }
            });
		} else if (r.Error == "errNoFunds") {
			Notification.Add (LocalizationManager.instance.localizationMap["Not enough money!"], true);
		} else {
			HandleResponseError (r);
		}
    }

    void OnHelpAd()
    {
        _vim.CameraScript.enabled =true;
        _local.Ads.ShowRewardedVideo(delegate () {
			Dictionary<string, object> req = new Dictionary<string, object> ();
			req.Add ("id", _local.ActiveProfile.ID);
			req.Add ("token", _local.Token);
			req.Add ("consume", true);
			_api.SendRequest ("/ad/", req, OnHelpAdCompleted);
            });
    }

    /// <summary>
    /// Same as OnHelpPayCompleted for the ad path, except that the refuel-only case also recenters
    /// the world and funds are not changed.
    /// </summary>
    void OnHelpAdCompleted(APIResponse r)
    {
		if (r.IsResponseSuccess ()) {
			_local.Token = SSTools.GetDictString("token", r.Dict);
			OverlayManager.Instance.DoCycle(delegate () {
				if (_checkFuel) {
					HelpResetVehicle ();
					_vim.AddFuel(20.0f);
				} else{
                    UpdateWorldOrigin(null);
                    _checkFuel = true;
					_vim.AddFuel(20.0f);
				}
				OnQuit_No();
            },
			delegate () {
				if (_local.IsAds ()) {
					_local.Ads.ShowBanner (true);
				}
			});
		} else {
            HandleResponseError(r);
        }
    }

    void OnHelpCancel()
    {
        _vim.CameraScript.enabled = true;        
    }

    /// <summary>
    /// Clears traffic and places the vehicle at the road entry on the side it entered the current
    /// cell, or at the first entry if none matches. Waypoints tagged NoTruckSpawn are skipped by
    /// following each one's first destination.
    /// </summary>
    void HelpResetVehicle()
    {
        TrafficSystem ts = TrafficSystem.Instance();
        if(ts)
        {
            ts.Clear();
        }

        IWCell c = IWPlayer.Instance.Cell;

        BetterList<IWRoadData> entries = new BetterList<IWRoadData>();
        BetterList<IWRoadData> exits = new BetterList<IWRoadData>();
        c.GetAllTrafficEntries(entries, exits);

        IWRoadData rd = null;
        foreach(IWRoadData i in entries){
            if(i.direction == _activeCellEntry){
                rd = i;
                break;
            }
        }
        if(rd == null){
            rd = entries[0];
        }

        TrafficWaypoint tw = rd.waypoint;
        while(tw.tag == "NoTruckSpawn")
        {
            tw = tw.Destinations[0];
        }

        ResetVehiclePosition(tw.Transf);
    }

    /// <summary>
    /// Turns the vehicle to the location's rotation and places it 0.8 units above the ground hit by
    /// a ray cast 10 units down on layer mask 4096, using a temporary object that is destroyed at
    /// once.
    /// </summary>
    void ResetVehiclePosition(Transform location)
    {
        _vim.transform.rotation = location.rotation;

        GameObject tmp = new GameObject("helpspawnpoint");
        Vector3 pos = location.position;
        RaycastHit hitInfo;
        if(Physics.Raycast(pos, Vector3.down, out hitInfo, 10.0f, 4096))
        {
            tmp.transform.position = hitInfo.point;
            tmp.transform.Translate(0.8f * Vector3.up);
        }

        _vim.transform.position = tmp.transform.position;
        DestroyImmediate(tmp);
    }

    /// <summary>
    /// Closes the reward: restores the driving camera, ends the fire fight, resumes NPCs and
    /// traffic, and applies arg as a funds change rather than a total.
    /// </summary>
    void OnRewardOk(object arg)
	{
		_vim.CameraScript.enabled = true;
		_vim.CameraScript.GetComponent<Camera>().enabled = true;

		_gmh.Fire.Hide();
		IWFire.current.StopFireFight();
		ResumeNPCs();
		TrafficSystem ts = TrafficSystem.Instance();
		if(ts){
			ts.Resume();
		}
        int funds = (int) arg;
        UpdateFunds(funds);
    }

    /// <summary>
    /// Plays a bonus video when one is ready; otherwise the reward view only refreshes its ad
    /// state. The bonus is AdValue times 1 + Bonus, rounded, so 100 with Bonus 0.25 gives 125. Here
    /// consume is false.
    /// </summary>
    void OnRewardBonus()
    {
        if(_local.Ads.IsRewardedVideoReady())
        {
            _local.Ads.ShowRewardedVideo (delegate() {
				Dictionary<string, object> req = new Dictionary<string, object> ();
				req.Add ("id", _local.ActiveProfile.ID);
				req.Add ("token", _local.Token);
				req.Add ("consume", false);
				_api.SendRequest ("/ad/", req, OnRewardAdCompleted);
            });
        }
        else{
            _gmh.Reward.UpdateAdStatus(_local.Ads.IsRewardedVideoReady(), Mathf.RoundToInt(_local.AdValue * (1.0f + _local.Bonus)), false);
        }
    }

    /// <summary>
    /// The reply refreshes the token and marks the bonus as earned in the reward view.
    /// </summary>
    void OnRewardAdCompleted(APIResponse r)
    {
		if (r.IsResponseSuccess ()) {
			_local.Token = SSTools.GetDictString("token", r.Dict);
			_gmh.Reward.UpdateAdStatus(_local.Ads.IsRewardedVideoReady(), Mathf.RoundToInt(_local.AdValue * (1.0f + _local.Bonus)), true);
		} else {
            HandleResponseError(r);
        }
    }

    public void ShowFireButton(bool show)
    {
        _gmh.FireBtn.gameObject.SetActive(show);
    }

    /// <summary>
    /// Requires drivetrain velo of at most 1. BeginFireFight fails unless the current fire is
    /// active, so only active fires can be fought. Arrows are hidden when it is the navigated fire,
    /// and the depot item count is noted for the reward.
    /// </summary>
    public void OnFireBtn()
    {
        Drivetrain drivetrain = _localVehicle.GetComponent<Drivetrain>();
        if(drivetrain.velo > 1.0f){
            Notification.Add(LocalizationManager.instance.localizationMap["You have to Stop!"], true);
            return;
        }

        if (!BeginFireFight(IWFire.current)) {
            return;
        }


        if(IWFire.current.FOD == _activefod){
            _iw.HideDirectionArrows();
        }
        _fitems = GameData.AvailableItemCount(_local.Funds, _local.Fires);

        // Behind an overlay cycle: recenter, start the fight, hide the driving input, minimap and
        // HUD, disable the driving camera, and open the fire view, which calls OnFireCompleted.
        OverlayManager.Instance.DoCycle(delegate () {
            UpdateWorldOrigin(null);
            _gmh.FireBtn.gameObject.SetActive(false);
            IWFire fire = IWFire.current;
            _fstart = SSTools.Seconds();
            fire.StartFireFight(_vim, _gmh.Fire, FPSCharacter);
            // Pedestrians and traffic hold still during the fight; they go on when it ends.
            SuspendNPCs();
            TrafficSystem ts = TrafficSystem.Instance();
            if(ts){
                ts.Suspend();
            }
            PlayerInput pi = PlayerInput[(int)_local.InputMode];
            pi.gameObject.SetActive(false);
            IWMinimap.Instance.Show(false);
			_gmh.MinimapBtn.defaultColor = Color.white;
            ShowFireGameplayUI(false);
            _vim.CameraScript.enabled = false;
            _vim.CameraScript.GetComponent<Camera>().enabled = false;
            _gmh.Fire.Show(OnFireCompleted);
		}, null);
	}

	/// <summary>
	/// Records the fight's duration. A put-out fire is reported with its number, the vehicle, and
	/// Seconds() minus FireTime, with the fire as context; an unfinished fight returns the fire to
	/// the active set and restores driving.
	/// </summary>
	void OnFireCompleted()
	{
		IWFire fire = IWFire.current;
		FireObjectData fod = GameData.GetFireObjectDataNum (fire.Number);
		fod.ExtinguishTime = SSTools.Seconds () - _fstart;
		_fstart = 0;
		if (fire.Extinguished) {
			Dictionary<string, object> req = new Dictionary<string, object>();
			req.Add ("id", _local.ActiveProfile.ID);
			req.Add ("vid", _local.VehicleID);
			req.Add ("time", SSTools.Seconds () - fod.FireTime);
			req.Add ("nr", fire.Number);
			_api.SendRequest ("/fire/", req, OnFireResponse, fire);
		} else {
			// Add throws on a key already present; BeginFireFight removed this number when the
			// fight began.
			_activefires.Add (fod.Number, fod);
            PlayerInput pi = PlayerInput[(int)_local.InputMode];
            pi.gameObject.SetActive(true);
            ShowFireGameplayUI(true);
            _vim.CameraScript.enabled = true;
            _vim.CameraScript.GetComponent<Camera>().enabled = true;

            _gmh.Fire.Hide();
            IWFire.current.StopFireFight();
            ResumeNPCs();
            TrafficSystem ts = TrafficSystem.Instance();
            if(ts){
                ts.Resume();
            }
        }
    }

    /// <summary>
    /// Success stores the vehicle's and the total fire counts from the reply and updates the fires
    /// achievement. A put-out fire ends navigation if it was the target, adds category progress,
    /// and moves to the extinguished set with its size kept and its ResetTime set ResetTime seconds
    /// ahead.
    /// </summary>
    void OnFireResponse(APIResponse r)
    {
		if (r.IsResponseSuccess ()) {
			IWFire fire = r.Context as IWFire;
			VehicleProperties vi = GameData.GetVehicle (_local.VehicleID);
			vi.Fires = SSTools.GetDictInt("fires", r.Dict);
			_local.Fires = SSTools.GetDictInt("total_fires", r.Dict);
            AchievementManager.Instance.SetProgress("fires", _local.Fires);
			int funds = SSTools.GetDictInt("funds", r.Dict);

			FireObjectData fod = GameData.GetFireObjectDataNum (fire.Number);

			if (fire.Extinguished) {
                if (fire.FOD == _activefod)
                {
                    _iw.ClearRoute();
                    _iw.HideDirectionArrows();
                    _gmh.RouteDistance.gameObject.SetActive(false);
                    _activefod = null;
                }

                if(fire.FireCat == FireCategory.eSimple)
                {
                    AchievementManager.Instance.AddProgress("cat1", 1);
                }
                if(fire.FireCat == FireCategory.eNormal)
                {
                    AchievementManager.Instance.AddProgress("cat2", 1);
                }
                if(fire.FireCat == FireCategory.eDifficult)
                {
                    AchievementManager.Instance.AddProgress("cat3", 1);
                }

                fire.EnableTrigger = false;
                fod.FireLod = IWFire.current.LodIdx;
				fod.FireTime = 0;
				fod.ResetTime = SSTools.Seconds () + ResetTime;
				_exfires.Add (fire.Number, fod);
			}

			// Restores the driving input and HUD, then shows the reward with the bonus amount,
			// funds gained, newly unlocked depot items, water used and a suggested next fire.
			OverlayManager.Instance.DoCycle (delegate() {
                PlayerInput pi = PlayerInput[(int)_local.InputMode];
                pi.gameObject.SetActive(true);
                ShowFireGameplayUI(true);
                if (fire.Extinguished)
                {
                    int cnt = GameData.AvailableItemCount(funds, _local.Fires) - _fitems;
                    List<FireObjectData> fodl = new List<FireObjectData>(_activefires.Values);
                    // Picks a random active fire to suggest as the next target; with none active
                    // (no free fire refilled the set) the reward suggests none.
                    FireObjectData near = fodl.Count > 0 ? fodl[UnityEngine.Random.Range(0, fodl.Count)] : null;
                    var route = near != null ? _iw.FindRouteToCell(near.X, near.Y, near.AccessFrom, IWPlayer.Instance.Waypoint, IWDestinationType.IWDestination1, false) : null;
                    if(route != null && route.path != null){
                        near.LastGPSDistance = route.path.Count - 1;
                    }
                    _gmh.Reward.Show(Mathf.RoundToInt(_local.AdValue * (1.0f + _local.Bonus)), _local.Ads.IsRewardedVideoReady(), funds - _local.Funds, cnt, Mathf.RoundToInt(fod.WaterUsed), near, OnRewardOk, OnRewardBonus);
                }
            }, null);
        }
        else {
            HandleResponseError(r);
            // A network error's retry sends the report again; any other refusal ends the fight as
            // one left unfinished: the fire goes back to the active set and the driving view returns.
            if (r.Error != "HTTP Error") {
                IWFire fire = r.Context as IWFire;
                _activefires.Add(fire.Number, GameData.GetFireObjectDataNum(fire.Number));
                PlayerInput[(int)_local.InputMode].gameObject.SetActive(true);
                ShowFireGameplayUI(true);
                OnRewardOk(0);
            }
        }
    }

	/// <summary>
	/// Gives a fire object its data from the active set, or else from the extinguished set; it is
	/// ignored before the world is ready.
	/// </summary>
	public void OnFireAssetLoaded(IWFire f)
	{
		if(!_iwready){
			return;
		}

		if(_activefires.ContainsKey(f.Number))
        {
            f.Initialize(_activefires[f.Number]);
        }
		else if(_exfires.ContainsKey(f.Number)){
			FireObjectData fod = _exfires [f.Number];
			f.Initialize(fod);
		}
	}

    /// <summary>
    /// Reschedules itself first, so the one-second cycle keeps running through the early return
    /// while the GPS list is open. Each pass ages active fires, expires extinguished ones, then
    /// tops the active set up to four.
    /// </summary>
    void OnFireUpdate()
    {
        _fireUpdateTimer = vp_Timer.In(1.0f, OnFireUpdate, 1);
        if (_gmh.SimpleGPS.isActiveAndEnabled) {
            return;
        }
        int now = SSTools.Seconds();
        // cnt counts active fires per category index, so the refill can tell which categories have
        // none.
        int[] cnt = new int[5];
        BetterList<FireObjectData> rem = new BetterList<FireObjectData>();
        foreach (int fn in _activefires.Keys) {
            FireObjectData fod = _activefires [fn];
            if (fod != null) {
                // Growth happens only off screen: a due fire in an invisible cell grows one size
                // and gets FireTime = now + 120 + 20*Category + 30*FireLod (category 1 growing to
                // size 2: now + 200). A due fire already at max size burns out into the
                // extinguished set, unless it is the navigated fire, which stays. Visible or
                // not-yet-due fires are only counted.
                if (fod.FireTime < now) {
                    if (!_iw.IsCellVisible(fod.Key)) {
                        if (fod.FireLod < fod.MaxLod) {
                            fod.FireLod++;
                            fod.FireTime = now + 120 + 20 * fod.Category + fod.FireLod * 30;
                            cnt [fod.Category] += 1;
                        } else {
                            if(_activefod != fod){
                                fod.FireTime = 0;
                                fod.ResetTime = now + ResetTime;
                                fod.FireLod = fod.MaxLod;
                                rem.Add(fod);
                            }
                            else {
                                cnt [fod.Category] += 1;
                            }
                        }
                    } else {
                        cnt [fod.Category] += 1;
                    }
                } else {
                    cnt [fod.Category] += 1;
                }
            }
        }

        // Moves happen after the loop, since changing a Dictionary while enumerating it throws.
        for (int i = 0; i < rem.Count; i++) {
            _activefires.Remove (rem [i].Number);
            _exfires.Add (rem [i].Number, rem [i]);
        }
        rem.Clear();
        // Extinguished fires past their ResetTime are reset and dropped from the set.
        foreach (int fn in _exfires.Keys) {
            FireObjectData fod = _exfires [fn];
            if(fod.ResetTime < now){
                fod.Reset();
                rem.Add(fod);
            }
        }
        for (int i = 0; i < rem.Count; i++) {
            _exfires.Remove(rem[i].Number);
        }

        // Refill order: a simple fire if none is active, then normal, then difficult, then normal
        // again. New fires get FireTime = now + 300 + 30*Category + 30*FireLod, and the loop stops
        // early when no data is found.
        while (_activefires.Count < 4) {
            FireObjectData fod;
            if(cnt[(int)FireCategory.eSimple] == 0){
                fod = GetAvailableFireData(FireCategory.eSimple);
                cnt[(int)FireCategory.eSimple]++;
            }
            else if(cnt[(int)FireCategory.eNormal] == 0){
                fod = GetAvailableFireData(FireCategory.eNormal);
                cnt[(int)FireCategory.eNormal]++;
            }
            else if(cnt[(int)FireCategory.eDifficult] == 0){
                fod = GetAvailableFireData(FireCategory.eDifficult);
                cnt[(int)FireCategory.eDifficult]++;
            }
            else {
                fod = GetAvailableFireData(FireCategory.eNormal);
                cnt[(int)FireCategory.eNormal]++;
            }

            if(fod == null) {
                break;
            }
            // Integer Random.Range excludes its maximum, so the + 1 lets the size reach MaxLod.
            fod.FireLod = UnityEngine.Random.Range(0, fod.MaxLod + 1);
            fod.FireTime = now + 300 + 30 * fod.Category + fod.FireLod * 30;
            _activefires.Add(fod.Number, fod);
        }
    }

    /// <summary>
    /// Draws random fire data of a category until one is available, with at most 100 draws. Returns
    /// null when no available data is found.
    /// </summary>
    FireObjectData GetAvailableFireData(FireCategory cat)
    {
        FireObjectData fod = null;
        int cnt = 0;
        do {
            ++cnt;
            if (cnt > 100) {
                fod = null;
                break;
            }
            fod = GameData.GetFireObjectData(cat);
        } while (fod != null && !fod.IsAvailable());
        return fod;
    }

    /// <summary>
    /// Claims an active fire for a fight by removing it; returns false when the fire is not active,
    /// as after a fight or a burn-out.
    /// </summary>
    public bool BeginFireFight(IWFire f) {

		if (_activefires.ContainsKey (f.Number)) {
			_activefires.Remove (f.Number);
			return true;
		}

		return false;
	}

	public void EndFireFight()
	{
	}

    /// <summary>
    /// Shows or hides the driving HUD around a fire fight; on show, the beam button follows the
    /// headlamps and the water display is refreshed without force.
    /// </summary>
    void ShowFireGameplayUI(bool show)
    {
        _gmh.BeaconsBtn.gameObject.SetActive(show);
        _gmh.Headlights.gameObject.SetActive(show);
        _gmh.MinimapBtn.gameObject.SetActive(show);
        _gmh.ParkingBrakeParent.gameObject.SetActive(show);
        _gmh.ExitButton.gameObject.SetActive(show);
        _gmh.Wipers.gameObject.SetActive(show);
        _gmh.CruiseControl.gameObject.SetActive(show);
        _gmh.Speed.gameObject.SetActive(show);
        _gmh.GPS.gameObject.SetActive(show);
        _gmh.Fuel.transform.parent.gameObject.SetActive(show);
        _gmh.DriverCamera.gameObject.SetActive(show);
        _gmh.RouteDistance.gameObject.SetActive(show);

        if(show)
        {
            _gmh.HeadlightBeam.gameObject.SetActive(_vim.IsHeadlamps());
            UpdateWaterAmount(_vim.Water, _vim.WaterCapacity, false);
        }
        else{
            _gmh.HeadlightBeam.gameObject.SetActive(false);
            _gmh.HydrantBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// At most one update per second, and none for an unchanged amount, unless forced. A forced
    /// call still sets the throttle: after a forced update at t=10, an unforced one at t=10.5 is
    /// skipped. Water is shown directly when it is on screen and no switch runs; otherwise it is
    /// queued.
    /// </summary>
    public void UpdateWaterAmount(float water, float capacity, bool force = false)
    {
        if(_waterUpdateTime > Time.time && !force)
            return;

        if(_prevWaterAmount == water && !force)
            return;

        _prevWaterAmount = water;
        _waterUpdateTime = Time.time + 1.0f;

        if(!_resourcesFunds && _currentResourceUpdate == null){
            DoUpdateWater(water, capacity);
        }
        else{
            UpdateResources(false, delegate(){ DoUpdateWater(water, capacity); });
        }
    }

    /// <summary>
    /// The slider shows water over capacity, so 1500 of 3000 sets 0.5.
    /// </summary>
    void DoUpdateWater(float water, float capacity)
    {
        _gmh.WaterAmount.text = Mathf.RoundToInt(water).ToString();
        TweenScale ts = _gmh.WaterAmount.GetComponent<TweenScale>();
        if(ts)
        {
            ts.ResetToBeginning();
            ts.PlayForward();
        }
        UISlider uis = _gmh.WaterAmount.GetComponentInParent<UISlider>();
        if(uis)
        {
            uis.value = water / capacity;
        }
    }

    void UpdateResources(bool funds, SSTools.Callback callback)
    {
        ResourceUpdateData r = new ResourceUpdateData();
		r.callback = callback;
		r.funds = funds;
		_resourceUpdates.Add (r);
    }

    /// <summary>
    /// Takes the oldest request when no switch is running. A request for the resource already shown
    /// runs its callback at once. Otherwise the shown one scales down to 0.1, ShowFundsResource or
    /// ShowWaterResource swaps it for the other and scales that one up, and UpdateCurrentResource
    /// finishes the switch.
    /// </summary>
    void TickResourceUpdates() {
		if (_resourceUpdates.Count == 0) {
			return;
		}

		if (_currentResourceUpdate == null) {
			ResourceUpdateData r = _resourceUpdates [0];
			_resourceUpdates.RemoveAt (0);

			if (r.funds == _resourcesFunds) {
				r.callback ();
				return;
			}

			_currentResourceUpdate = r;
			if (r.funds) {
				
				_gmh.TWWater.to = new Vector3(0.1f, 0.1f, 0.1f);
				_gmh.TWWater.onFinished.Clear ();
				_gmh.TWWater.onFinished.Add (new EventDelegate (ShowFundsResource));
				_gmh.TWWater.SetStartToCurrentValue ();
				_gmh.TWWater.ResetToBeginning ();
				_gmh.TWWater.PlayForward ();
			} else {
				_gmh.TWFunds.to = new Vector3(0.1f, 0.1f, 0.1f);
				_gmh.TWFunds.onFinished.Clear ();
				_gmh.TWFunds.onFinished.Add (new EventDelegate (ShowWaterResource));
				_gmh.TWFunds.SetStartToCurrentValue ();
				_gmh.TWFunds.ResetToBeginning ();
				_gmh.TWFunds.PlayForward ();
			}
		}
    }

	/// <summary>
	/// Hides water, shows funds and grows them to full scale; the finish callback completes the
	/// switch. ShowWaterResource is the mirror case.
	/// </summary>
	void ShowFundsResource()
	{
		_gmh.TWWater.gameObject.SetActive(false);
		_gmh.TWFunds.gameObject.SetActive(true);

		_gmh.TWFunds.to = Vector3.one;
		_gmh.TWFunds.onFinished.Clear ();
		_gmh.TWFunds.onFinished.Add(new EventDelegate(UpdateCurrentResource));
		_gmh.TWFunds.SetStartToCurrentValue();
		_gmh.TWFunds.ResetToBeginning();
		_gmh.TWFunds.PlayForward();
	}

	void ShowWaterResource()
	{
		_gmh.TWFunds.gameObject.SetActive(false);
		_gmh.TWWater.gameObject.SetActive(true);

		_gmh.TWWater.to = Vector3.one;
		_gmh.TWWater.onFinished.Clear ();
		_gmh.TWWater.onFinished.Add(new EventDelegate(UpdateCurrentResource));
		_gmh.TWWater.SetStartToCurrentValue();
		_gmh.TWWater.ResetToBeginning();
		_gmh.TWWater.PlayForward();
	}

	/// <summary>
	/// Records the newly shown resource before running the callback; _currentResourceUpdate is
	/// cleared only afterwards, so a callback that checks it still sees a switch running.
	/// </summary>
	void UpdateCurrentResource()
	{
		_resourcesFunds = _currentResourceUpdate.funds;
		_currentResourceUpdate.callback ();
		_currentResourceUpdate = null;
	}

    /// <summary>
    /// Every ten seconds, queues a switch to the other resource with an empty callback, except
    /// while the fire view is up.
    /// </summary>
    void OnResourceTimer()
    {
        _resourceTimer = vp_Timer.In(10.0f, OnResourceTimer, 1);
        
        if (_gmh.Fire.isActiveAndEnabled) {
            return;
        }

        UpdateResources(!_resourcesFunds, delegate () {
        });
    }

    public void OnWaterHydrant(bool entered)
    {
        _gmh.HydrantBtn.gameObject.SetActive(entered);
    }

    /// <summary>
    /// Speed must be at most 1. The suppressant amount is kept while the tank refills, so its
    /// fraction is diluted: 0.2 of 500 water is 100, and refilled to 2000 it becomes 0.05. The
    /// refill runs in the second delegate.
    /// </summary>
    public void OnWaterHydrantBtn()
    {
        if(_vim.Velocity > 1.0f)
        {
            Notification.Add(LocalizationManager.instance.localizationMap["Slow down!"], true);
            return;
        }

        OverlayManager.Instance.DoCycle(delegate () {
            _gmh.HydrantBtn.gameObject.SetActive(false);
            UpdateWorldOrigin(null);
        }, delegate() {
            float suppressant = _vim.Suppressant * _vim.Water;
			_vim.Water = _vim.WaterCapacity;
			_vim.Suppressant = suppressant / _vim.WaterCapacity;
            AchievementManager.Instance.SetProgress("hydrant", true);
            UpdateWaterAmount(_vim.Water, _vim.WaterCapacity, true);
		});
    }

    /// <summary>
    /// Toggles the beacons and colors the pressed button dark green while they are on.
    /// </summary>
    public void OnBeaconsBtn()
    {
        if(!_vim){
            return;
        }
        AlarmBeacons bs = _vim.Beacons;
        bool on = !bs.IsActive;
        bs.Activate(on);

        UIButton btn = UIButton.current;
        btn.defaultColor = on ? SSTools.darkgreen : Color.white;
    }

	public void OnParkingBrake()
	{
		if (_vim != null) {
			bool on = _vim.ToggleHandBrake ();
			UILabel l = GameMenuHelper.Instance.ParkingBrake.GetComponentInChildren<UILabel>();
			l.color = on ? Color.red : Color.white;
		}
	}

    /// <summary>
    /// Traffic asks whether a road near loc must be cleared; the answer is yes only when the
    /// beacons are on and the player is closer than 50 units (squared distance under 2500).
    /// </summary>
    public bool NeedFreeRoad(object args)
    {
        Vector3 loc = (Vector3) args;
        if(IWPlayer.Instance == null){
            return false;
        }

        return _vim.Beacons.IsActive && (IWPlayer.Instance.Transf.position - loc).sqrMagnitude < 2500.0f;
    }

    /// <summary>
    /// Entering or leaving a car wash queues funds onto the screen.
    /// </summary>
    public void OnCarwash(bool enable)
    {
        UpdateResources(true, delegate(){});
        _gmh.CarwashBtn.gameObject.SetActive(enable);
    }

    void OnCarwashBtn()
    {
        OverlayManager.Instance.DoCycle(delegate () {
            _gmh.CarwashBtn.gameObject.SetActive(false);
            UpdateWorldOrigin(null);
            _gmh.Carwash.Show(_local.AdValue, _local.Ads.IsRewardedVideoReady(), OnCarwashPay, OnCarwashAd, OnCarwashCancel);
        }, null);
    }

    void OnCarwashPay()
    {
        _vim.CameraScript.enabled = true;
        Dictionary<string, object> req = new Dictionary<string, object>();
        req.Add ("id", _local.ActiveProfile.ID);
        req.Add ("token", _local.Token);
		req.Add ("amount", _local.AdValue);
        _api.SendRequest ("/pay/", req, OnCarwashPayCompleted);
    }

    /// <summary>
    /// On success, dirt 1.0 is written to both the saved vehicle and the live one, then funds are
    /// updated from the reply's total.
    /// </summary>
    void OnCarwashPayCompleted(APIResponse r)
    {
        if(r.IsResponseSuccess()) {
			_local.Token = SSTools.GetDictString("token", r.Dict);
            OverlayManager.Instance.DoCycle(delegate () {
                VehicleProperties vi = GameData.GetVehicle(_local.VehicleID);
                vi.Dirt = 1.0f;
                _vim.Dirt = 1.0f;
            },
            delegate () {
                UpdateFunds(SSTools.GetDictInt("funds", r.Dict) - _local.Funds);
                Notification.Add(LocalizationManager.instance.localizationMap["Your vehicle is clean!"], true);
                AchievementManager.Instance.SetProgress("washed", true);
            });
		} else if (r.Error == "errNoFunds") {
			Notification.Add (LocalizationManager.instance.localizationMap["Not enough money!"], true);
		} else {
			HandleResponseError (r);
		}
    }

    void OnCarwashAd()
    {
        _vim.CameraScript.enabled = true;
        _local.Ads.ShowRewardedVideo(delegate () {
			Dictionary<string, object> req = new Dictionary<string, object>();
			req.Add ("id", _local.ActiveProfile.ID);
			req.Add ("token", _local.Token);
			req.Add ("consume", true);
			_api.SendRequest ("/ad/", req, OnCarwashAdCompleted);
            });
    }

    void OnCarwashAdCompleted(APIResponse r)
    {
		if (r.IsResponseSuccess ()) {
			_local.Token = SSTools.GetDictString("token", r.Dict);
			OverlayManager.Instance.DoCycle(delegate () {
					VehicleProperties vi = GameData.GetVehicle(_local.VehicleID);
					vi.Dirt = 1.0f;
					_vim.Dirt = 1.0f;
	            },
				delegate () {
					Notification.Add(LocalizationManager.instance.localizationMap["Your vehicle is clean!"], true);
                    AchievementManager.Instance.SetProgress("washed", true);
				});
		} else {
            HandleResponseError(r);
        }
    }

    void OnCarwashCancel()
    {
        _vim.CameraScript.enabled = true;
    }

	public void EnterDepot(bool show)
    {
        _gmh.DepotBtn.gameObject.SetActive(show);
    }

    /// <summary>
    /// Like OnQuit_Yes, but the vehicle stays marked in the depot, so StartLevelLoad saves an empty
    /// state and the next start spawns at the depot.
    /// </summary>
    void OnDepotBtn()
    {
        _vim.GetComponent<Rigidbody>().isKinematic = true;
        VehicleProperties vi = GameData.GetVehicle(_local.VehicleID);
        vi.InDepot = true;
        StartExit();
    }

    /// <summary>
    /// Cancels the repeating fire and resource timers and the ad timer, and unhooks the unlock
    /// callback.
    /// </summary>
    void OnDestroy()
    {
        AchievementManager.Instance.UnlockCallback = null;

        if(_fireUpdateTimer != null){
            _fireUpdateTimer.Cancel();
            _fireUpdateTimer = null;
        }
        if(_resourceTimer != null){
            _resourceTimer.Cancel();
            _resourceTimer = null;
        }

        if(_enableAdsTimer != null){
            _enableAdsTimer.Cancel();
            _enableAdsTimer = null;
        }
    }

    /// <summary>
    /// Mode 2 colors the button blue, mode 1 dark green, and any other mode white.
    /// </summary>
    public void OnWipersButton()
    {
        if(!_vim){
            return;
        }
        int wiperMode = _vim.OnWipers();
        UIButton btn = UIButton.current;
        if(wiperMode == 2){
            btn.defaultColor = Color.blue;
        }
        else if(wiperMode == 1){
            btn.defaultColor = SSTools.darkgreen;
        }
        else{
            btn.defaultColor = Color.white;
        }
    }

    public void OnStartRain()
    {
        if(!_vim){
            return;
        }
        IWClimate.Instance.SwitchRain();
    }

    /// <summary>
    /// args hold whether it is raining and whether rain effects are shown; while raining, effects
    /// are paused or resumed to match.
    /// </summary>
    void OnRainStateChanged(object arg)
    {
        if(_vim == null){
            return;
        }
        object[] args = (object[]) arg;
        bool raining = (bool) args[0];
        bool showhide = (bool) args[1];

        if(raining){
            _vim.StartRain(true);
			if(!showhide){
				_vim.PauseRain();
			}
			else{
				_vim.ResumeRain();
			}
        }
        else{
            _vim.StartRain(false);
        }
    }

    /// <summary>
    /// Hides an active object and remembers it; inactive ones are left alone, so they stay hidden
    /// afterwards. _uistate.Add throws on a duplicate, which is why OnAdjustSeat clears it first.
    /// </summary>
    void DisableUIState(GameObject go)
    {
        if(go.activeSelf){
            go.SetActive(false);
            _uistate.Add(go, true);
        }
    }

    /// <summary>
    /// Opens seat adjustment: hides the input layout, closes the quit dialog and unpauses, clears
    /// the remembered HUD set, hides the banner and every active HUD control, closes the minimap
    /// and opens the seat view.
    /// </summary>
    public void OnAdjustSeat()
    {
        PlayerInput pim = PlayerInput[(int)_local.InputMode];
        pim.gameObject.SetActive(false);

        _gmh.QuitConfirm.SetActive(false);
        Time.timeScale = 1;
        AudioListener.pause = false;

        _uistate.Clear();
        if(_local.IsAds())
        {
            _local.Ads.ShowBanner(false);
        }

        DisableUIState(_gmh.ExitButton.gameObject);
        DisableUIState(_gmh.DriverCamera.gameObject);
        DisableUIState(_gmh.FuelBtn.gameObject);
        DisableUIState(_gmh.TollBtn.gameObject);
        DisableUIState(_gmh.GPS.gameObject);
        DisableUIState(_gmh.CruiseControl.gameObject);
        DisableUIState(_gmh.Wipers.gameObject);
        DisableUIState(_gmh.Headlights.gameObject);
        DisableUIState(_gmh.HeadlightBeam.gameObject);
        DisableUIState(_gmh.ParkingBrakeParent.gameObject);
        DisableUIState(_gmh.Speed.gameObject);
        DisableUIState(_gmh.MinimapBtn.gameObject);
        DisableUIState(_gmh.RouteDistance.gameObject);
        DisableUIState(_gmh.BeaconsBtn.gameObject);

        IWMinimap mm = IWMinimap.Instance;
        if(mm != null && mm.IsVisible()){
            mm.Show(false);
            _gmh.MinimapBtn.defaultColor = mm.IsVisible() ? Color.blue : Color.white;
        }
        _gmh.AdjustSeat.Show(_vim, OnAdjustSeatCompleted);
    }

    /// <summary>
    /// Restores the input layout and only the HUD objects that were active before adjustment, then
    /// shows the banner again.
    /// </summary>
    void OnAdjustSeatCompleted()
    {
        PlayerInput pim = PlayerInput[(int)_local.InputMode];
        pim.gameObject.SetActive(true);
        foreach(var i in _uistate.Keys){
            i.SetActive(true);
        }
        _uistate.Clear();

        if(_local.IsAds())
        {
            _local.Ads.ShowBanner(true);
        }
    }

    /// <summary>
    /// On pause, saves the vehicle as StartLevelLoad does, without fuel or stats, unless an ad is
    /// visible; the ad manager is told of every pause.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if(pauseStatus)
        {
            if(!_local.Ads.IsAdVisible() && _vim)
            {
                VehicleProperties vi = GameData.GetVehicle(_local.VehicleID);
                RaycastHit hit;
                if(Physics.Raycast(_vim.transform.position, Vector3.down, out hit, 20.0f, 4096))
                {
                    IWCell cell = hit.collider.GetComponentInParent<IWCell>();
                    UpdateWorldOrigin(cell);
                    vi.State = _vim.SerializeState();
                    if(cell != null && !string.IsNullOrEmpty(vi.SpawnCell) && !vi.SpawnCell.StartsWith(cell.GetKey()))
                    {
                        vi.SpawnCell = cell.GetKey();
                    }
                }
                else {
                    vi.State = new Dictionary<string, object>();
                }
                IWClimate climate = IWClimate.Instance;
                vi.SetClimate(climate.Snow, climate.Outside);
                vi.WorldMap = _iw.MapName;

                _local.Save(GameData);
            }
            _local.Ads.OnPause(pauseStatus);
        }
    }

    /// <summary>
    /// An unlocked achievement hides the banner for 15 seconds; another unlock restarts the wait.
    /// </summary>
    void OnAchievementUnlocked(object arg)
    {
        if(_local.IsAds())
        {
            _local.Ads.ShowBanner(false);
            if(_enableAdsTimer != null){
                _enableAdsTimer.Cancel() ;
            }
            _enableAdsTimer = vp_Timer.In(15f, EnableAds, 1);
        }
    }

    void EnableAds()
    {
        if(_local.IsAds())
        {
            _local.Ads.ShowBanner(true);
        }
    }
}
