/*
 * Pools a fixed set of traffic vehicles, places them on lane waypoints near the player, and
 * recycles them when they get too far from the player or too far ahead of it along their own
 * heading. Awake moves every vehicle in Vehicles into the inactive pool. A self-rescheduling timer
 * then calls OnSpawnTimer, which walks the waypoint graph outward from the player's waypoint
 * through FindSpawns. Candidates are filtered by IsSafeSpawn and IsPlayerVisible, and at most one
 * vehicle is activated per tick. FixedUpdate sets per-vehicle raycasting by proximity and, twice a
 * second, returns one distant vehicle to the pool through RemoveRunning. Suspend and Resume stop
 * and restart the timer chain and the running vehicles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class TrafficSystem : MonoBehaviour
{
    /// <summary>
    /// The only vehicles this class ever spawns; Awake deactivates them all and puts them in
    /// _available.
    /// </summary>
    public GameObject[] Vehicles;
    public bool        AutoStart;
    /// <summary>
    /// When set, FindSpawns prefers waypoints hidden from the player by SpawnOcclusionMask and
    /// abandons a branch beyond twice SpawnDistance.
    /// </summary>
    public bool        CheckSpawnRay;
    public int         VehicleLimit    = 5;
    public float       TickInterval    = 2.0f;
    /// <summary>
    /// Road distance, summed step by step with CalcSimpleDistance, that FindSpawns walks before a
    /// waypoint normally qualifies as a spawn.
    /// </summary>
    public float       SpawnDistance   = 50.0f;
    public float       RemoveDistance  = 140.0f;
    /// <summary>
    /// Compared with the dot product of (player - vehicle) and the vehicle's unit forward, so this
    /// is a signed distance in world units along the vehicle's heading; at -90, a vehicle more than
    /// 90 units ahead of the player in its own direction is recycled.
    /// </summary>
    public float       RemoveOtherDirection = -90;

    public LayerMask   SpawnOcclusionMask;
    public LayerMask   Ground;
    public Material[]  BodyColors;


    protected Transform        _vehicle;
    /// <summary>
    /// _available holds inactive pooled vehicles and _running the active ones; OnSpawnTimer and
    /// RemoveRunning move vehicles between the two.
    /// </summary>
    protected BetterList<GameObject>    _available = new BetterList<GameObject>();
    protected BetterList<GameObject>    _running = new BetterList<GameObject>();
    /// <summary>
    /// Candidate spawn transforms, cleared each tick; FindSpawns both fills and returns this same
    /// list.
    /// </summary>
    protected BetterList<Transform>     _spawns  = new BetterList<Transform>();
    /// <summary>
    /// Scratch copy used by ReleaseCell and Clear.
    /// </summary>
    protected BetterList<GameObject>    _tempList = new BetterList<GameObject>();
    protected vp_Timer         _spawnTimer;
    /// <summary>
    /// Free slots for the current tick (VehicleLimit minus the running count), set by OnSpawnTimer
    /// before FindSpawns reads it to bound the search.
    /// </summary>
    protected int              _freeVehicles;
    protected float            _nextRemove;
    /// <summary>
    /// Optional extra predicate consulted by IsSafeSpawn; null disables it.
    /// </summary>
    protected SSTools.IsCallbackArg _customSafeCheck;


    private static TrafficSystem _instance;


	private void Awake()
    {
        _instance = this;
        foreach (var go in Vehicles)
        {
            go.SetActive(false);
            _available.Add(go);
        }
	}

    // Use this for initialization
    void Start()
    {
        // The first spawn tick comes after 2 seconds; each tick then schedules the next one.
        if (AutoStart)
            _spawnTimer = vp_Timer.In(2, OnSpawnTimer, 1);
	}

    /// <summary>
    /// Returns a vehicle to the pool. It goes back to _available only if it was running, so a
    /// repeated call does not add it twice. Its components are reset and it is deactivated either
    /// way.
    /// </summary>
    public void RemoveRunning(GameObject go)
    {
        if (go == null) { return; }

        if (_running.Remove(go))
        {
            _available.Add(go);
        }

        var st = go.GetComponent<SimpleTraffic>();
        if (st != null)
            st.Reset();

        var tl = go.GetComponent<TrafficLogic>();
        if (tl != null)
            tl.Reset();

        go.SetActive(false);
    }

    public void SetCustomSafeCheck(SSTools.IsCallbackArg safeCheck)
    {
        _customSafeCheck = safeCheck;
    }

    /// <summary>
    /// Applied to every pooled vehicle, active or not, so vehicles spawned later keep it.
    /// </summary>
    public void SetClearRoadCallback(SSTools.IsCallbackArg clearRoad)
    {
        for (int i = 0; i < Vehicles.Length; ++i)
        {
            var tl = Vehicles[i].GetComponent<TrafficLogic>();
            if (tl != null)
                tl.ClearRoadCallback = clearRoad;
        }
    }

	void FixedUpdate() 
    {
        var iw = IWPlayer.Instance;
        if (iw == null) { return; }
        
        // First pass: only vehicles within 30 units of the player (compared squared, 900) do
        // raycasts.
        for (int i = 0; i < _running.Count; ++i)
        {
            var traffic = _running[i].GetComponent<TrafficLogic>();
            if (traffic == null) { continue; }
            //raycast only when player is close
            traffic.DoRaycast = (iw.Transf.position - traffic.transform.position).sqrMagnitude < (30 * 30);
        }
        
        // Second pass: a vehicle far from the player still raycasts if any other running vehicle
        // is within 30 units of it; this checks positions, not the other vehicle's flag.
        for (int i = 0; i < _running.Count; ++i)
        {
            var traffic = _running[i].GetComponent<TrafficLogic>();
            if (traffic != null && !traffic.DoRaycast)
            {
                for (int j = 0; j < _running.Count; ++j)
                {
                    if (j == i) { continue; }

                    if ((traffic.transform.position - _running[j].transform.position).sqrMagnitude < (30 * 30))
                    {
                        traffic.DoRaycast = true;
                        break;
                    }
                }
            }
        }

        // Removal is checked at most every 0.5 s, and only after the raycast flags are updated.
        if (_nextRemove > Time.time)
            return;
        _nextRemove = Time.time + 0.5f;

        // Only the first vehicle that fails a check is recycled per pass, and the break also ends
        // the enumeration right after RemoveRunning has changed _running.
        foreach (var car in _running)
        {
            var delta = PlayerVehicle.position - car.transform.position;
            if (delta.sqrMagnitude > (RemoveDistance * RemoveDistance))
            {
                RemoveRunning(car);
                break;
            }

            // Example: a car at z=100 facing +z with the player at z=0 gives delta.z=-100 and
            // dp=-100, which is below the default -90, so the car is removed.
            var dp = Vector3.Dot(delta, car.transform.forward);
            if (dp < RemoveOtherDirection)
            {
                RemoveRunning(car);
                break;
            }
        }
	}

    public static TrafficSystem Instance()
    {
        return _instance;
    }

    /// <summary>
    /// Looked up lazily from the CarGameManager and cached; stays null until that manager has a
    /// LocalVehicle.
    /// </summary>
    protected Transform PlayerVehicle
    {
        get
        {
            if (_vehicle == null)
            {
                var gmgr = GameManager.Instance() as CarGameManager;
                if (gmgr.LocalVehicle)
                    _vehicle = gmgr.LocalVehicle.transform;            
            }
            return _vehicle;
        }
    }

    void OnDestroy()
    {
        if (_spawnTimer)
        {
            _spawnTimer.Cancel();
            _spawnTimer = null;
        }

        _instance = null;
    }

    void OnSpawnTimer()
    {
        _spawns.Clear();
        // Rescheduled before any early return, so the chain keeps running even on ticks that spawn
        // nothing.
        _spawnTimer = vp_Timer.In(TickInterval, OnSpawnTimer, 1);
        // Example: a limit of 5 with 3 running gives 2 free slots; zero or fewer ends the tick.
        _freeVehicles = VehicleLimit - _running.size;
        if (_freeVehicles <= 0) { return; }
        if (!PlayerVehicle) { return; }

        var start = (GameManager.Instance() as CarGameManager).GetPlayerVehicleWaypoint();
        if (start != null)
        {
            FindSpawns(start, PlayerVehicle, 0);
        }

        if (_spawns.size <= 0) { return; }

        // Tries random candidates until one passes IsSafeSpawn again and is placed. Each rejected
        // candidate is dropped, and the loop stops after the first spawn or when either list runs
        // out.
        for (int idx = _running.size; idx < VehicleLimit; ++idx)
        {
            if (_available.size == 0)
                break;

            if (_spawns.size == 0)
                break;
            
            var rnd = Random.Range(0, _spawns.size);
            var spawn = _spawns[rnd];
            
            var tw = spawn.GetComponent<TrafficWaypoint>();
            if (IsSafeSpawn(tw))
            {
                var pick = Random.Range(0, _available.size);
                var vehicle = _available[pick];
                var stVehicle = vehicle.GetComponent<SimpleTraffic>();
                var tlVehicle = vehicle.GetComponent<TrafficLogic>();
                // The chosen spawn leaves the list before the ground check, so a spawn without
                // ground is not retried this tick.
                _spawns.RemoveAt(rnd);
				
                vehicle.transform.position = spawn.position;
                vehicle.transform.rotation = spawn.rotation;

                if (tlVehicle != null)
                {
                    var tr = vehicle.transform;
                    tlVehicle.steerInput = 0;
                    tlVehicle.brakeInput = 0;

                    RaycastHit hit;
                    // Needs ground on the Ground layers within 2 units below the spawn; otherwise
                    // continue skips activation and the vehicle stays in _available.
                    if (!Physics.Raycast(tr.position, -tr.up, out hit, 2, Ground.value))
                        continue;

                    // The vehicle is snapped to the hit point, raised by its GroundOffset along
                    // its up axis, and tilted so its up matches the ground normal.
                    tr.position = hit.point;
                    tr.Translate(tr.up * tlVehicle.GroundOffset, Space.World);
                    tr.rotation = Quaternion.FromToRotation(tr.up, hit.normal) * tr.rotation;

                    tlVehicle.Next = spawn.GetComponent<TrafficWaypoint>();
                }

                _available.RemoveAt(pick);
                vehicle.SetActive(true);
                // Whatever speed the body had is halved and pointed along its new forward; for
                // example, 10 becomes 5 along forward.
                vehicle.GetComponent<Rigidbody>().velocity = vehicle.transform.forward * vehicle.GetComponent<Rigidbody>().velocity.magnitude/2.0f;

                if (stVehicle != null)
                {
                    stVehicle.Resume();
                    // Each vehicle kind gets a random BodyColors entry in its BodyColorSlot; an
                    // empty BodyColors leaves the materials untouched.
                    if (BodyColors.Length > 0)
                    {
                        var mats = stVehicle.Body.materials;
                        mats[stVehicle.BodyColorSlot] = BodyColors[Random.Range(0, BodyColors.Length)];
                        stVehicle.Body.materials = mats;
                    }
                }
                if (tlVehicle != null)
                {
                    tlVehicle.Resume();
                    if (BodyColors.Length > 0)
                    {
                        var mats = tlVehicle.Body.materials;
                        mats[tlVehicle.BodyColorSlot] = BodyColors[Random.Range(0, BodyColors.Length)];
                        tlVehicle.Body.materials = mats;
                    }
                }
                _running.Add(vehicle);

                break;
            }

            _spawns.RemoveAt(rnd);
        }
    }

    /// <summary>
    /// Recursively walks Destinations from wp, adding the CalcSimpleDistance of each step to
    /// distance, and appends qualifying waypoints and their Opposite lanes to _spawns. A waypoint
    /// tagged NoTraffic or NoTruckSpawn, or one with a negative SpeedLimit, ends the branch at
    /// once.
    /// </summary>
    BetterList<Transform> FindSpawns(TrafficWaypoint wp, Transform player, float distance)
    {
        TrafficWaypoint tw = wp;
        if (tw.tag == "NoTraffic") { return _spawns; }
        if (tw.tag == "NoTruckSpawn") { return _spawns; }
        if (tw.SpeedLimit < 0.0f) { return _spawns; }

        // Integer division: the walk continues while there are fewer than two candidates per free
        // slot, so with 2 free slots it stops once 4 are collected.
        while (_spawns.size/2 < _freeVehicles)
        {
            // Past SpawnDistance without CheckSpawnRay, the current waypoint and its Opposite
            // become candidates if safe, and the branch ends.
            if (distance > SpawnDistance)
            {
                if (!CheckSpawnRay)
                {
                    if (IsSafeSpawn(tw))
                        _spawns.Add(tw.Transf);
                    if (tw.Opposite != null && IsSafeSpawn(tw.Opposite))
                        _spawns.Add(tw.Opposite.Transf);

                    return _spawns;
                }

                {
                    // With CheckSpawnRay, the branch is abandoned beyond twice SpawnDistance; the
                    // current waypoint is taken there only when nothing has been found yet.
                    if (distance > SpawnDistance*2)
                    {
                        if (_spawns.size == 0)
                        {
                            if (IsSafeSpawn(tw))
                                _spawns.Add(tw.Transf);
                            if (tw.Opposite != null && IsSafeSpawn(tw.Opposite))
                                _spawns.Add(tw.Opposite.Transf);

                            return _spawns;
                        }
                        
                        return _spawns;
                    }
                    // Between SpawnDistance and twice that, a waypoint hidden from the player ends
                    // the branch; its Opposite is added only if it is hidden too.
                    if (!IsPlayerVisible(player, tw.Transf))
                    {
                        if (IsSafeSpawn(tw))
                            _spawns.Add(tw.Transf);
                        if (tw.Opposite != null && IsSafeSpawn(tw.Opposite) && !IsPlayerVisible(player, tw.Opposite.Transf))
                            _spawns.Add(tw.Opposite.Transf);

                        return _spawns;
                    }
                }
            }

            if (tw.Destinations == null || tw.Destinations.Length <= 0 || tw.Destinations[0] == null)
                return _spawns;
            // At a fork, each branch is walked recursively with its own running distance, all
            // branches share _spawns, and this call then ends.
            if (tw.Destinations.Length > 1)
            {
                foreach (TrafficWaypoint w in tw.Destinations)
                    FindSpawns(w, player, distance + CalcSimpleDistance(w.Transf.position, tw.Transf.position));
                return _spawns;
            }

            var old = tw;
            tw = tw.Destinations[0];

            distance += CalcSimpleDistance(tw.Transf.position, old.Transf.position);

            // With CheckSpawnRay, a hidden waypoint already qualifies once the distance passes 16.
            if (distance > 16 && CheckSpawnRay && !IsPlayerVisible(player, tw.Transf))
            {
                if (IsSafeSpawn(tw))
                    _spawns.Add(tw.Transf);
                if (tw.Opposite != null && IsSafeSpawn(tw.Opposite) && !IsPlayerVisible(player, tw.Opposite.Transf))
                    _spawns.Add(tw.Opposite.Transf);

                return _spawns;
            }
        }

        return _spawns;
    }

    /// <summary>
    /// Manhattan distance on the ground plane, ignoring height: (0,5,0) to (3,0,4) gives 3 + 4 = 7.
    /// </summary>
    float CalcSimpleDistance(Vector3 p1, Vector3 p2)
    {
        return Mathf.Abs(p1.x - p2.x) + Mathf.Abs(p1.z - p2.z);
    }

    /// <summary>
    /// Rejects a waypoint that is tagged NoTraffic or NoTruckSpawn, has a registered priority
    /// vehicle with Speed above 20, has a running vehicle within 8 units, fails the custom check,
    /// or lies within 10 units of the player.
    /// </summary>
    bool IsSafeSpawn(TrafficWaypoint tw)
    {
        if (tw.tag == "NoTraffic") { return false; }
        if (tw.tag == "NoTruckSpawn") { return false; }

        if (tw.GetPriorityVehicleCount() > 0)
        {
            for (int idx = 0; idx < tw.Vehicles.Count; ++idx)
            {
                var pv = tw.Vehicles[idx];
                if (pv.Speed > 20)
                    return false;
            }
        }

		foreach (var go in _running)
		{
			var d = (go.transform.position - tw.Transf.position).sqrMagnitude;
			if (d < (8 * 8))
				return false;
		}

		if (_customSafeCheck != null && !_customSafeCheck(tw))
			return false;

		var lp = PlayerVehicle.position - tw.Transf.position;
		if (lp.sqrMagnitude <= (10 * 10))
			return false;

        return true;
    }

    /// <summary>
    /// Casts from the spawn toward the player against SpawnOcclusionMask, stopping one unit short
    /// of the player; any hit counts as hidden. The debug line is blue when hidden and red when
    /// visible, and it lasts one second.
    /// </summary>
    bool IsPlayerVisible(Transform player, Transform spwn)
    {
        // check visibility of spawn for player
        var direction = player.position - spwn.position;
        var d = direction.magnitude;

        if (Physics.Raycast(spwn.position, direction, d - 1.0f, SpawnOcclusionMask.value))
        {
            Debug.DrawLine(spwn.position, player.position, Color.blue, 1);
            return false; //hidden
        }
        else
        {
            Debug.DrawLine(spwn.position, player.position, Color.red, 1);
            return true;
        }
    }

    #region PAUSE
    /// <summary>
    /// Cancels the spawn chain and pauses each running vehicle through its TrafficLogic, or through
    /// its SimpleTraffic when it has no TrafficLogic.
    /// </summary>
    public void Suspend()
    {
        if (_spawnTimer != null)
        {
            _spawnTimer.Cancel();
            _spawnTimer = null;
        }

        foreach (var runner in _running)
        {
            var tlRunner = runner.GetComponent<TrafficLogic>();
            if (tlRunner != null)
                tlRunner.Suspend();
            else
            {
                var stRunner = runner.GetComponent<SimpleTraffic>();
                if (stRunner != null)
                    stRunner.Suspend();
            }
        }
    }

    public void Resume()
    {
        // Starts a new spawn chain that fires after TickInterval.
        _spawnTimer = vp_Timer.In(TickInterval, OnSpawnTimer, 1);

        foreach (var runner in _running)
        {
            var tlRunner = runner.GetComponent<TrafficLogic>();
            if (tlRunner != null)
                tlRunner.Resume();
            else
            {
                var stRunner = runner.GetComponent<SimpleTraffic>();
                if (stRunner != null)
                    stRunner.Resume();
            }
        }
    }
    #endregion

    /// <summary>
    /// Recycles every running vehicle whose SimpleTraffic or TrafficLogic depends on transf.
    /// </summary>
    public void ReleaseCell(Transform transf)
    {
        _tempList.Clear();

        // Matches are gathered first because RemoveRunning changes _running. A vehicle that
        // matches through both components is listed twice, and the second RemoveRunning finds it
        // no longer running, so it does not add it to _available again.
        foreach (var runner in _running)
        {
            var stRunner = runner.GetComponent<SimpleTraffic>();
            if (stRunner != null && stRunner.IsDepending(transf))
                _tempList.Add(runner);
            
            var tlRunner = runner.GetComponent<TrafficLogic>();
            if (tlRunner != null && tlRunner.IsDepending(transf))
                _tempList.Add(runner);
        }

        for (int idx = 0; idx < _tempList.size; ++idx)
        {
            RemoveRunning(_tempList[idx]);
        }
    }

    /// <summary>
    /// Recycles all running vehicles, copying the list first for the same reason as ReleaseCell.
    /// </summary>
    public void Clear()
    {
        _tempList.Clear();
        foreach (var runner in _running)
        {
            _tempList.Add(runner);
        }

        for (int idx = 0; idx < _tempList.size; ++idx)
        {
            RemoveRunning(_tempList[idx]);
        }
    }
}
