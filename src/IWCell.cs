/*
 * Represents one square of a streamed road grid. Cells are placed 108 world units apart, know up
 * to four neighbours, and link their traffic exit waypoints to the matching entry waypoints of
 * those neighbours through the direction setters. Each frame, Update measures the player's
 * horizontal squared distance. A close cell asks the manager for one missing neighbour through
 * SpawnNeighbours, and a distant one unlinks itself and calls ReleaseCell. On half-second timers,
 * Update also swaps pooled NPCs in and out and toggles asset visibility. IWCellData holds a cell's
 * saved description and converts it to and from a dictionary of plain values.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class IWCell : MonoBehaviour {
	public int PrefabId;
	public int AltitudeOffset;
	public IWDirection AltitudeExits;
	/// <summary>
	/// Reset walks every entry of this array and clears its Asset reference.
	/// </summary>
	public IWDestination[] Destinations;
	
	/// <summary>
	/// Bit flags of the open sides. IsExit tests them with a bitwise AND, so one value can mark
	/// several sides at once.
	/// </summary>
	[SerializeField][HideInInspector]private IWDirection _exits;
	[SerializeField][HideInInspector]private bool _enableDestinations;
	private bool _pedestrians;
	private int _minpedestrians;
	private int _maxpedestrians = 1;
	/// <summary>
	/// Starts true. SpawnNeighbours sets it to whether more than one open side still lacked a
	/// neighbour, and Reset sets it back to true.
	/// </summary>
	private bool _isLoading = true;
	
	/// <summary>
	/// Each side has four lane slots. Exit slot i of one cell is wired to entry slot i on the
	/// facing side of the neighbour, so lane order must agree between prefabs.
	/// </summary>
	[SerializeField][HideInInspector]
	private TrafficWaypoint[] _trafficNorthExits = new TrafficWaypoint[4];
	[SerializeField][HideInInspector]
	private TrafficWaypoint[] _trafficSouthExits = new TrafficWaypoint[4];
	[SerializeField][HideInInspector]
	private TrafficWaypoint[] _trafficWestExits = new TrafficWaypoint[4];
	[SerializeField][HideInInspector]
	private TrafficWaypoint[] _trafficEastExits = new TrafficWaypoint[4];
	[SerializeField][HideInInspector]
	private TrafficWaypoint[] _trafficNorthEntries = new TrafficWaypoint[4];
	[SerializeField][HideInInspector]
	private TrafficWaypoint[] _trafficSouthEntries = new TrafficWaypoint[4];
	[SerializeField][HideInInspector]
	private TrafficWaypoint[] _trafficWestEntries = new TrafficWaypoint[4];
	[SerializeField][HideInInspector]
	private TrafficWaypoint[] _trafficEastEntries = new TrafficWaypoint[4];
	
	/// <summary>
	/// Neighbours in a fixed order: 0 north, 1 south, 2 west, 3 east. The properties, Reset and
	/// SpawnNeighbours all rely on this order.
	/// </summary>
	private IWCell[] _neighbors = new IWCell[4];
	/// <summary>
	/// While set, Update stops spawning and releasing NPCs. SuspendNPCs sets it, and ResumeNPCs and
	/// Reset clear it.
	/// </summary>
	private bool _npcSuspended;
	private Transform _transf;
	private int _x;
	private int _y;
	private uint _randomseed;
	private IWManager _manager;
	/// <summary>
	/// Created on first use through NPCTPs. Update and the suspend methods check it for null rather
	/// than creating it.
	/// </summary>
	private BetterList<IWNPCTargetPos> _npcs;
	private BetterList<IWAsset> _assets = new BetterList<IWAsset>();
	private BetterList<IWNPCTarget> _npcTargets = new BetterList<IWNPCTarget>();
	/// <summary>
	/// Both timers start at zero, so the first qualifying frame runs the check at once. Each check
	/// then pushes its timer half a second ahead.
	/// </summary>
	private float _nextNPCCheck;
	private float _nextCellSpawn;
	
	public bool IsLoading { get { return _isLoading ; } }
	public bool Pedestrians { get { return _pedestrians; } set { _pedestrians = value; } }
	public int MaxPedestrians { get { return _maxpedestrians; } set { _maxpedestrians = value; } }
	public int MinPedestrians { get { return _minpedestrians; } set { _minpedestrians = value; } }
	public TrafficWaypoint[] TrafficNorthExits { get { return _trafficNorthExits; } }
	public TrafficWaypoint[] TrafficSouthExits { get { return _trafficSouthExits; } }
	public TrafficWaypoint[] TrafficWestExits { get { return _trafficWestExits; } }
	public TrafficWaypoint[] TrafficEastExits { get { return _trafficEastExits; } }
	
	public TrafficWaypoint[] TrafficNorthEntries { get { return _trafficNorthEntries; } }
	public TrafficWaypoint[] TrafficSouthEntries { get { return _trafficSouthEntries; } }
	public TrafficWaypoint[] TrafficWestEntries { get { return _trafficWestEntries; } }
	public TrafficWaypoint[] TrafficEastEntries { get { return _trafficEastEntries; } }
	public BetterList<IWNPCTarget> NPCTargets { get { return _npcTargets; } }
	
	public int Altitude { get { return _altitude; } }
	public BetterList<IWNPCTargetPos> NPCTPs { 
		get { 
			if(_npcs == null)
				_npcs = new BetterList<IWNPCTargetPos>();
			
			return _npcs;
		}
	}

	public bool EnableDestinations { get { return _enableDestinations; } set { _enableDestinations = value; } }
	
	/// <summary>
	/// Cached transform. Awake also fills the cache, so the null check only matters if this is read
	/// before Awake.
	/// </summary>
	public Transform Transf { 
		get { 
			if(_transf == null)
				_transf = transform;
			
			return _transf; 
		} 
	}
	public IWDirection Exits { get { return _exits; } set { _exits = value; } }
	public uint RandomSeed { get { return _randomseed; } }
	public BetterList<IWAsset> Assets { 
		get { 
			if(_assets == null)
				_assets = new BetterList<IWAsset>();
			return _assets; 
		} 
	}
	
	/// <summary>
	/// Fetches IWManager.Instance on first use and keeps it.
	/// </summary>
	private IWManager Manager {
		get {
			if(_manager == null)
				_manager = IWManager.Instance;
			
			return _manager;
		}
	}
	
	/// <summary>
	/// Setting a neighbour points each non-null north exit lane i at that neighbour's south entry
	/// lane i, as a one-element array. The target can be null when the neighbour has no waypoint in
	/// that slot. Setting null clears those destinations. The link runs one way only, so
	/// SpawnNeighbours also sets the reverse side on the other cell.
	/// </summary>
	public IWCell North { 
		get { return _neighbors[0]; }
		set { 
			_neighbors[0] = value;
			
			if(value != null)
			{
				for(int i=0;i<_trafficNorthExits.Length;i++)
				{
					if(_trafficNorthExits[i] != null)
						_trafficNorthExits[i].Destinations = new TrafficWaypoint[1] {value._trafficSouthEntries[i]};
				}
			} else {
				foreach(TrafficWaypoint tw in _trafficNorthExits)
				{
					if(tw != null)
						tw.Destinations = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Same wiring as North, with south exits pointed at the neighbour's north entries.
	/// </summary>
	public IWCell South { 
		get { return _neighbors[1]; }
		set { 
			_neighbors[1] = value;
			
			if(value != null)
			{
				for(int i=0;i<_trafficSouthExits.Length;i++)
				{
					if(_trafficSouthExits[i] != null)
						_trafficSouthExits[i].Destinations = new TrafficWaypoint[1]{value._trafficNorthEntries[i]};
				}
			} else {
				foreach(TrafficWaypoint tw in _trafficSouthExits)
				{
					if(tw != null)
						tw.Destinations = null;
				}
			}
		}
	}
	
	/// <summary>
	/// West exits are pointed at the neighbour's east entries, lane by lane.
	/// </summary>
	public IWCell West { 
		get { return _neighbors[2]; }
		set { 
			_neighbors[2] = value;
			
			if(value != null)
			{
				for(int i=0;i<_trafficWestExits.Length;i++)
				{
					if(_trafficWestExits[i] != null)
						_trafficWestExits[i].Destinations = new TrafficWaypoint[1]{value._trafficEastEntries[i]};
				}
			} else {
				foreach(TrafficWaypoint tw in _trafficWestExits)
				{
					if(tw != null)
						tw.Destinations = null;
				}
			}
		}
	}
	
	/// <summary>
	/// East exits are pointed at the neighbour's west entries, lane by lane.
	/// </summary>
	public IWCell East { 
		get { return _neighbors[3]; }
		set { 
			_neighbors[3] = value;
			
			if(value != null)
			{
				for(int i=0;i<_trafficEastExits.Length;i++)
				{
					if(_trafficEastExits[i] != null)
						_trafficEastExits[i].Destinations = new TrafficWaypoint[1]{value._trafficWestEntries[i]};
				}
			} else {
				foreach(TrafficWaypoint tw in _trafficEastExits)
				{
					if(tw != null)
						tw.Destinations = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Recycles IWRoadData objects. Everything in res is moved into cache and res is cleared. Then
	/// each non-null entry waypoint on an open side is given an object from the end of cache, or a
	/// new one if cache is empty. For example, res holding 3 items and a cell with two north
	/// entries leaves res with 2 and cache with 1. The returned list is res itself, ordered north,
	/// south, west, east.
	/// </summary>
	public BetterList<IWRoadData> GetAllTrafficEntries(BetterList<IWRoadData> res, BetterList<IWRoadData> cache)
	{
		//fill up cache
		foreach(IWRoadData rd in res)
		{
			cache.Add(rd);
		}
		res.Clear();
		
		//fill up result
		if(IsExit(IWDirection.IWNorth))
		{
			foreach(TrafficWaypoint tw in _trafficNorthEntries)
			{
				if(tw != null)
				{
					IWRoadData data;
					if(cache.Count > 0)
					{
						// Reads the last item and then pops it, so cache works as a stack.
						data = cache[cache.Count-1];
						cache.Pop();
					} else {
						data = new IWRoadData();
					}
					data.direction = IWDirection.IWNorth;
					data.waypoint = tw;
					res.Add(data);
				}
			}
		}
		
		if(IsExit(IWDirection.IWSouth))
		{
			foreach(TrafficWaypoint tw in _trafficSouthEntries)
			{
				if(tw != null)
				{
					IWRoadData data;
					if(cache.Count > 0)
					{
						data = cache[cache.Count-1];
						cache.Pop();
					} else {
						data = new IWRoadData();
					}
					data.direction = IWDirection.IWSouth;
					data.waypoint = tw;
					res.Add(data);
				}
			}
		}
		
		if(IsExit(IWDirection.IWWest))
		{
			foreach(TrafficWaypoint tw in _trafficWestEntries)
			{
				if(tw != null)
				{
					IWRoadData data;
					if(cache.Count > 0)
					{
						data = cache[cache.Count-1];
						cache.Pop();
					} else {
						data = new IWRoadData();
					}
					data.direction = IWDirection.IWWest;
					data.waypoint = tw;
					res.Add(data);
				}
			}
		}
		
		if(IsExit(IWDirection.IWEast))
		{
			foreach(TrafficWaypoint tw in _trafficEastEntries)
			{
				if(tw != null)
				{
					IWRoadData data;
					if(cache.Count > 0)
					{
						data = cache[cache.Count-1];
						cache.Pop();
					} else {
						data = new IWRoadData();
					}
					data.direction = IWDirection.IWEast;
					data.waypoint = tw;
					res.Add(data);
				}
			}
		}
		return res;
	}
	
	/// <summary>
	/// Mirrors GetAllTrafficEntries with the same recycling of res into cache, but collects exit
	/// waypoints instead.
	/// </summary>
	public BetterList<IWRoadData> GetAllTrafficExits(BetterList<IWRoadData> res, BetterList<IWRoadData> cache)
	{
		//fill up cache
		foreach(IWRoadData rd in res)
		{
			cache.Add(rd);
		}
		res.Clear();
		
		//fill up result
		if(IsExit(IWDirection.IWNorth))
		{
			foreach(TrafficWaypoint tw in _trafficNorthExits)
			{
				if(tw != null)
				{
					IWRoadData data;
					if(cache.Count > 0)
					{
						data = cache[cache.Count-1];
						cache.Pop();
					} else {
						data = new IWRoadData();
					}
					data.direction = IWDirection.IWNorth;
					data.waypoint = tw;
					res.Add(data);
				}
			}
		}
		
		if(IsExit(IWDirection.IWSouth))
		{
			foreach(TrafficWaypoint tw in _trafficSouthExits)
			{
				if(tw != null)
				{
					IWRoadData data;
					if(cache.Count > 0)
					{
						data = cache[cache.Count-1];
						cache.Pop();
					} else {
						data = new IWRoadData();
					}
					data.direction = IWDirection.IWSouth;
					data.waypoint = tw;
					res.Add(data);
				}
			}
		}
		
		if(IsExit(IWDirection.IWWest))
		{
			foreach(TrafficWaypoint tw in _trafficWestExits)
			{
				if(tw != null)
				{
					IWRoadData data;
					if(cache.Count > 0)
					{
						data = cache[cache.Count-1];
						cache.Pop();
					} else {
						data = new IWRoadData();
					}
					data.direction = IWDirection.IWWest;
					data.waypoint = tw;
					res.Add(data);
				}
			}
		}
		
		if(IsExit(IWDirection.IWEast))
		{
			foreach(TrafficWaypoint tw in _trafficEastExits)
			{
				if(tw != null)
				{
					IWRoadData data;
					if(cache.Count > 0)
					{
						data = cache[cache.Count-1];
						cache.Pop();
					} else {
						data = new IWRoadData();
					}
					data.direction = IWDirection.IWEast;
					data.waypoint = tw;
					res.Add(data);
				}
			}
		}
		return res;
	}
	
	/// <summary>
	/// Linear scan of the lane slots. Passing null returns true whenever any slot is empty, and the
	/// other seven checks behave the same way.
	/// </summary>
	public bool IsNorthEntry(TrafficWaypoint w)
	{
		foreach(TrafficWaypoint tw in _trafficNorthEntries)
			if(tw == w)
				return true;
		
		return false;
	}
	
	public bool IsSouthEntry(TrafficWaypoint w)
	{
		foreach(TrafficWaypoint tw in _trafficSouthEntries)
			if(tw == w)
				return true;
		
		return false;
	}
	
	public bool IsWestEntry(TrafficWaypoint w)
	{
		foreach(TrafficWaypoint tw in _trafficWestEntries)
			if(tw == w)
				return true;
		
		return false;
	}
	
	public bool IsEastEntry(TrafficWaypoint w)
	{
		foreach(TrafficWaypoint tw in _trafficEastEntries)
			if(tw == w)
				return true;
		
		return false;
	}
	
	public bool IsNorthExit(TrafficWaypoint w)
	{
		foreach(TrafficWaypoint tw in _trafficNorthExits)
			if(tw == w)
				return true;
		
		return false;
	}
	
	public bool IsSouthExit(TrafficWaypoint w)
	{
		foreach(TrafficWaypoint tw in _trafficSouthExits)
			if(tw == w)
				return true;
		
		return false;
	}
	
	public bool IsWestExit(TrafficWaypoint w)
	{
		foreach(TrafficWaypoint tw in _trafficWestExits)
			if(tw == w)
				return true;
		
		return false;
	}
	
	public bool IsEastExit(TrafficWaypoint w)
	{
		foreach(TrafficWaypoint tw in _trafficEastExits)
			if(tw == w)
				return true;
		
		return false;
	}
	
	public int X { get { return _x; } }
	public int Y { get { return _y; } }
	
	private int _altitude;
	private float _nextAssetCheck;
	IWCellData _iwcd;
	/// <summary>
	/// Grid y sets world x and grid x sets world z, each offset by the origin and scaled by 108.
	/// Altitude is used directly as height. For example, x=3, y=5, ox=2, oy=4 places the cell at
	/// (108, altitude, 108). Setting a positive _nextAssetCheck also turns on the asset checks in
	/// Update, which skip while it is zero.
	/// </summary>
	public void Initialize(int x, int y, int ox, int oy, int altitude, uint seed, IWCellData cd)
	{
		_iwcd = cd;
		_randomseed = seed;
		_x = x;
		_y = y;
		_altitude = altitude;
		Vector3 pos = new Vector3((_y-oy)*108f, _altitude*1f, (_x-ox)*108f);
		Transf.position = pos;
		_nextAssetCheck = Time.time + 0.5f;
	}
	
	/// <summary>
	/// Any draw distance other than Always starts hidden. Update's periodic check later shows
	/// Medium and Near assets when the player is close enough.
	/// </summary>
	public void AddAsset(IWAsset a)
	{
		_assets.Add(a);
		if(a.DrawDistance != IWDrawDistance.Always)
		{
			a.gameObject.SetActive(false);	
		}
	}
	
	/// <summary>
	/// Uses the same formula as Initialize against a new origin, so cells stay 108 units apart
	/// after the world is re-centred.
	/// </summary>
	public void ResetOrigin(int x, int y)
	{
		Vector3 pos = new Vector3((_y-y)*108f, _altitude*1f, (_x-x)*108f);
		Transf.position = pos;
	}
	
	/// <summary>
	/// Key of the form "x_y", so grid (3, -2) gives "3_-2".
	/// </summary>
	public string GetKey()
	{
		return _x.ToString() + "_" + _y.ToString();
	}
	
	/// <summary>
	/// Neighbours are unlinked while the references are still valid. Setting North.South to null
	/// also clears that neighbour's south exit destinations. Only then is the local array cleared.
	/// Asset objects are dropped from the list but are not deactivated here.
	/// </summary>
	public void Reset()
	{
		if(North)
		   North.South = null;
		if(South)
			South.North = null;
		if(West)
			West.East = null;
		if(East)
			East.West = null;
		
		for(int i = 0; i < _neighbors.Length; i++)
			_neighbors[i] = null;
		
		_x = 0;
		_y = 0;
		_altitude = 0;
		
        Assets.Clear();
		
		ClearDestinations(_trafficWestExits);
		ClearDestinations(_trafficEastExits);
		ClearDestinations(_trafficNorthExits);
		ClearDestinations(_trafficSouthExits);
		
		foreach(IWDestination id in Destinations)
		{
			id.Asset = null;
		}
		
		HideDirectionArrow();
		EnableDestinations = false;
		_isLoading = true;
		_npcSuspended = false;
	}
	
	/// <summary>
	/// A single-destination array, like the ones the direction setters create, keeps its array and
	/// has slot 0 nulled. Any other shape, including an empty array, is replaced by null.
	/// </summary>
	void ClearDestinations(TrafficWaypoint[] dests)
	{
		foreach(TrafficWaypoint t in dests)
		{
			if(t != null)
			{
				if(t.Destinations != null && t.Destinations.Length == 1)
				{
					t.Destinations[0] = null;
				}
				else
				{
					t.Destinations = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Update measures player distance from this transform. It defaults to the cell's own cached
	/// transform, and subclasses may override it.
	/// </summary>
	protected virtual Transform Origin {
		get {
			if(_transf == null)
				_transf = transform;
			
			return _transf;
		}
	}
	
	void Awake()
	{
		_transf = transform;
	}
	
	void Start () {
	}
	
	/// <summary>
	/// Distances are squared and horizontal. Below 6400 (80 units) a neighbour may spawn, and above
	/// 35344 (188 units) the cell is released. The NPC band lies between 625 (25 units) and 3600
	/// (60 units).
	/// </summary>
	void Update()
	{
		IWPlayer p = IWPlayer.Instance;
		
		if(p)
		{
			// Despite the names, the first value is the squared x difference and the second is the
			// squared z difference.
			float my = this.Origin.position.x - p.Transf.position.x;
			my *= my;
			float mx = this.Origin.position.z - p.Transf.position.z;
			mx *= mx;
			float dst = my + mx;
			
			// At most one neighbour is requested every half second.
			if(dst < 6400f && _nextCellSpawn < Time.time)
			{
				_nextCellSpawn = Time.time + 0.5f;
				this.SpawnNeighbours(p.Transf.position);
			}
			
			// Remove only clears the neighbours' pointers to this cell and leaves their traffic
			// destinations untouched. Execution does not stop after ReleaseCell, so the checks
			// below still run this frame.
			if(dst > 35344f)
			{
				foreach(IWCell c in _neighbors)
				{
					if(c != null)
					{
						c.Remove(this);
					}
				}
				
				Manager.ReleaseCell(this);
			}

			if(_npcs != null && _npcs.Count > 0 && !_npcSuspended && _nextNPCCheck < Time.time) {
				_nextNPCCheck = Time.time+0.5f;
				foreach(IWNPCTargetPos iwnpctp in _npcs)
				{
					// Distance is measured from the slot's stored position, which is updated only
					// when its NPC is released.
					Vector3 npcpos = Transf.TransformPoint(iwnpctp.Pos);
					float mag = (p.Transf.position - npcpos).sqrMagnitude;
					if(iwnpctp.NPC)
					{
						// Past 60 units, the NPC's current local position and last target are
						// written back into the slot. A later respawn therefore resumes from
						// there, and the NPC is returned to the manager.
						if(mag > 3600f)
						{
							iwnpctp.Pos = iwnpctp.NPC.Transf.localPosition;
							iwnpctp.Target = iwnpctp.NPC.LastTarget as IWNPCTarget;
							IWManager.Instance.ReleaseNPC(iwnpctp.NPC);
							iwnpctp.NPC = null;
						}
					} else {
						// Spawns only between 25 and 60 units, so NPCs never appear right beside
						// the player. GetNPC may return null, in which case the slot is retried at
						// the next check.
						if(mag < 3600f &&
							mag > 625f )
						{
							IWNPCMovement npc = IWManager.Instance.GetNPC();
							if(npc != null) {
								Vector3 newpos = iwnpctp.Pos;
								// Lifts the NPC 0.25 above its stored point before parenting it to
								// the cell.
								newpos.y += 0.25f;
								npc.Transf.parent = Transf;
								npc.Transf.localPosition = newpos;
								npc.SetTarget(iwnpctp.Target);
								iwnpctp.NPC = npc;
							}
						}	
					}
				}
			}
			
			// Only Medium and Near assets are toggled, against the manager's squared thresholds.
			// Other draw distances are left as they are.
			if(_nextAssetCheck > 0f && _nextAssetCheck < Time.time)
			{
				_nextAssetCheck = Time.time + 0.5f;
				for(int i=0;i<_assets.Count;i++)
				{
					IWAsset ia = _assets[i];
					if(ia.DrawDistance == IWDrawDistance.Medium)
					{
						float mag = (p.Transf.position - ia.Transf.position).sqrMagnitude;
						ia.Show(mag < IWManager.MediumDrawDistanceSq);
					}
					else if(ia.DrawDistance == IWDrawDistance.Near)
					{
						float mag = (p.Transf.position - ia.Transf.position).sqrMagnitude;
						ia.Show(mag < IWManager.NearDrawDistanceSq);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Among open sides that have no neighbour yet, picks the one whose adjacent cell centre is
	/// closest to the player. North lies at +108 on world x and west at +108 on world z, matching
	/// Initialize's axis swap. For example, with the cell at the origin and the player at x=50,
	/// z=10, north scores 3464 and west scores 12104, so north wins.
	/// </summary>
	public void SpawnNeighbours(Vector3 plrpos)
	{
		IWDirection dir = IWDirection.IWNone;
		float best = float.MaxValue;
		int count = 0;
		if(IsExit(IWDirection.IWNorth) && _neighbors[0] == null)
		{
			count++;
			float dist = SSTools.cDistanceSq(
				plrpos.x,
				plrpos.z,
				_transf.position.x+108f,
				_transf.position.z);
			if(dist < best)
			{
				best = dist;
				dir = IWDirection.IWNorth;
			}
		}
		
		if(IsExit(IWDirection.IWSouth) && _neighbors[1] == null)
		{
			count++;
			float dist = SSTools.cDistanceSq(
				plrpos.x,
				plrpos.z,
				_transf.position.x-108f,
				_transf.position.z);
			if(dist < best)
			{
				best = dist;
				dir = IWDirection.IWSouth;
			}
		}
		
		if(IsExit(IWDirection.IWWest) && _neighbors[2] == null)
		{
			count++;
			float dist = SSTools.cDistanceSq(
				plrpos.x,
				plrpos.z,
				_transf.position.x,
				_transf.position.z+108f);
			if(dist < best)
			{
				best = dist;
				dir = IWDirection.IWWest;
			}
		}
		
		if(IsExit(IWDirection.IWEast) && _neighbors[3] == null)
		{
			count++;
			float dist = SSTools.cDistanceSq(
				plrpos.x,
				plrpos.z,
				_transf.position.x,
				_transf.position.z-108f);
			if(dist < best)
				dir = IWDirection.IWEast;
		}
		// The count includes the side about to be filled. With only one missing neighbour this
		// becomes false.
		_isLoading = count > 1;
		if(dir == IWDirection.IWNorth)
		{
			// Asks the manager for the cell one step away. It passes the altitude raised by
			// AltitudeOffset, a length taken from that side's exit array, and the side the new
			// cell is entered from. The two setters then wire traffic in both directions.
			IWCell cell = Manager.GetCell(_x, _y+1, _altitude+AltitudeOffset, SSTools.GetArrayLength(_trafficNorthExits), IWDirection.IWSouth, null);
			North = cell;
			cell.South = this;
		} else if(dir == IWDirection.IWSouth)
		{
			IWCell cell = Manager.GetCell(_x, _y-1, _altitude+AltitudeOffset, SSTools.GetArrayLength(_trafficSouthExits), IWDirection.IWNorth, null);
			South = cell;
			cell.North = this;
		} else if(dir == IWDirection.IWWest)
		{
			IWCell cell = Manager.GetCell(_x+1, _y, _altitude+AltitudeOffset, SSTools.GetArrayLength(_trafficWestExits), IWDirection.IWEast, null);
			West = cell;
			cell.East = this;
		} else if(dir == IWDirection.IWEast)
		{
			IWCell cell = Manager.GetCell(_x-1, _y, _altitude+AltitudeOffset, SSTools.GetArrayLength(_trafficEastExits), IWDirection.IWWest, null);
			East = cell;
			cell.West = this;
		}
	}
	
	
	/// <summary>
	/// Only clears pointers. The traffic destinations set by the direction setters are not touched.
	/// </summary>
	public void Remove(IWCell cell)
	{
		for(int i = 0; i < _neighbors.Length; i++)
		{
			if(_neighbors[i] == cell)
				_neighbors[i] = null;
		}
	}
	
	/// <summary>
	/// True if any bit of exit is set in _exits. For example, with north and east both set,
	/// IsExit(IWNorth) and IsExit(IWEast) are both true.
	/// </summary>
	public bool IsExit(IWDirection exit)
	{
		return (((int)_exits & (int)exit) > 0);
	}
	
	/// <summary>
	/// The arrow is deactivated, not destroyed, so ShowDirectionArrow can reuse it from the cache.
	/// </summary>
	public virtual void HideDirectionArrow()
	{
		if(_activeDirectionArrow)
		{
			_activeDirectionArrow.SetActive(false);
		}
		_activeDirectionArrow = null;
	}
	protected GameObject _activeDirectionArrow;
	protected Dictionary<int, GameObject> _directionArrows = new Dictionary<int, GameObject>();
	/// <summary>
	/// Shows arrows only at junctions with three or four open sides, and only when both the entry
	/// and the exit are given. The entry side sets the arrow's rotation, and the entry and exit
	/// pair selects one of three prefabs. For example, entering from north and leaving east uses
	/// prefab 0 rotated 270 degrees. An exit equal to the entry matches no case, so nothing is
	/// shown.
	/// </summary>
	public virtual void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
	{
		int exits = 0;
		exits += IsExit(IWDirection.IWNorth) ? 1 : 0;
		exits += IsExit(IWDirection.IWSouth) ? 1 : 0;
		exits += IsExit(IWDirection.IWWest) ? 1 : 0;
		exits += IsExit(IWDirection.IWEast) ? 1 : 0;
		
		if(exits <= 2 || cellentry == IWDirection.IWNone || cellexit == IWDirection.IWNone)
			return;
		
		GameObject arrowprefab = null;
		float arroworientation = 0f;
		
		switch(cellentry)
		{
		case IWDirection.IWNorth:
			arroworientation = 270f;
			switch(cellexit)
			{
			case IWDirection.IWSouth: arrowprefab = Manager.DirectionPrefabs[2]; break;
			case IWDirection.IWWest: arrowprefab = Manager.DirectionPrefabs[1]; break;
			case IWDirection.IWEast: arrowprefab = Manager.DirectionPrefabs[0]; break;
			}
			break;
		case IWDirection.IWSouth:
			arroworientation = 90f;
			switch(cellexit)
			{
			case IWDirection.IWNorth: arrowprefab = Manager.DirectionPrefabs[2]; break;
			case IWDirection.IWWest: arrowprefab = Manager.DirectionPrefabs[0]; break;
			case IWDirection.IWEast: arrowprefab = Manager.DirectionPrefabs[1]; break;
			}
			break;
		case IWDirection.IWWest:
			arroworientation = 180f;
			switch(cellexit)
			{
			case IWDirection.IWSouth: arrowprefab = Manager.DirectionPrefabs[1]; break;
			case IWDirection.IWNorth: arrowprefab = Manager.DirectionPrefabs[0]; break;
			case IWDirection.IWEast: arrowprefab = Manager.DirectionPrefabs[2]; break;
			}
			break;
		case IWDirection.IWEast:
			arroworientation = 0f;
			switch(cellexit)
			{
			case IWDirection.IWSouth: arrowprefab = Manager.DirectionPrefabs[0]; break;
			case IWDirection.IWWest: arrowprefab = Manager.DirectionPrefabs[2]; break;
			case IWDirection.IWNorth: arrowprefab = Manager.DirectionPrefabs[1]; break;
			}
			break;
		}
		
		if(arrowprefab != null)
		{
			GameObject go = null;
			
			// The cache key is entry times 10 plus exit. Each arrow is made once per cell and
			// reused after that. A destroyed arrow compares as null, so it gets rebuilt and takes
			// the place of the old one under its key.
			int cachekey = ((int)cellentry * 10) + (int)cellexit;
			if(_directionArrows.ContainsKey(cachekey))
			{
				go = _directionArrows[cachekey];
			}
			
			if(go == null)
			{
				go = GameObject.Instantiate(arrowprefab, Vector3.zero, Quaternion.identity);
				go.transform.parent = this.Transf;
				go.transform.localEulerAngles = new Vector3(0f, arroworientation, 0f);
				go.transform.localPosition = new Vector3(0f, 2.9f, 0f);
				
				_directionArrows[cachekey] = go;
			}
			
			go.SetActive(true);
			_activeDirectionArrow = go;
		}
	}
	
	/// <summary>
	/// Returns the first asset whose Idx matches, or null if none does.
	/// </summary>
	public IWAsset GetAsset(int idx)
	{
		foreach(IWAsset a in Assets)
		{
			if(a.Idx == idx)
				return a;
		}
		
		return null;
	}

	/// <summary>
	/// The flag makes repeated calls do nothing. It also stops Update from swapping NPCs until
	/// ResumeNPCs runs.
	/// </summary>
	public void SuspendNPCs()
	{
		if(_npcSuspended)
			return;
		
		_npcSuspended = true;
		if(_npcs != null)
		{
			foreach(IWNPCTargetPos iwnpctp in _npcs)
			{
				if(iwnpctp.NPC)
				{
					iwnpctp.NPC.Suspend();
				}
			}
		}
	}
	
	/// <summary>
	/// Does nothing unless the cell is suspended. Otherwise it resumes every live NPC and lets
	/// Update swap NPCs again.
	/// </summary>
	public void ResumeNPCs()
	{
		if(!_npcSuspended)
			return;
		
		_npcSuspended = false;
		if(_npcs != null)
		{
			foreach(IWNPCTargetPos iwnpctp in _npcs)
			{
				if(iwnpctp.NPC)
				{
					iwnpctp.NPC.Resume();
				}
			}
		}
	}

	/// <summary>
	/// Packs |x| from bit 10 upward and |y| from bit 2 upward, with bit 1 marking negative x and
	/// bit 0 marking negative y. For example, x=-3, y=2 gives 3072 + 8 + 2 = 3082. Results stay
	/// distinct only while |y| is below 256, since larger values reach the bits used for x.
	/// </summary>
	public static int SpawnId(int x, int y)
	{
		return (Math.Abs(x) << 10) + (Math.Abs(y) << 2) + (x >= 0 ? 0 : 2) + (y >= 0 ? 0 : 1);
	}
}

public class IWCellData {
	public int prefabid;
	public IWCell cell;
	public uint randomseed;
	public bool destinations;
	public int altitude;
	public BetterList<int> destassets;

	public BetterList<IWNPCData> npctargets;
	public int maxnpcs;
	public int minnpcs;
	public IWSubLevel sublevel;

	public BetterList<IWAssetData> assets = new BetterList<IWAssetData>();
	
	public IWCellData(int prefid, IWCell c = null)
	{
		prefabid = prefid;
		cell = c;
	}
	
	public override string ToString ()
	{
		return prefabid.ToString();
	}

	/// <summary>
	/// Always writes "id". Destinations, a non-zero altitude, assets and NPC targets are written
	/// only when present, so a prefab 7 cell with none of them becomes just {"id": 7}.
	/// </summary>
	public System.Collections.IDictionary Data { 
		get {
			Dictionary<string, object> d = new Dictionary<string, object>();
			d.Add("id", prefabid);
			if(destinations)
			{
				List<int> dests = new List<int>();
				foreach(int i in destassets)
				{
					dests.Add(i);
				}
				d.Add("dst", dests);
			}
			if(altitude != 0)
			{
				d.Add("alt", altitude);
			}
			
			if(assets.Count > 0)
			{
				List<object> assetList = new List<object>();
				foreach(IWAssetData iwa in assets)
				{
					assetList.Add(iwa.Data);
				}
				d.Add("assets", assetList);
			}
			
			// The min and max counts are saved only when there is at least one target.
			if(npctargets != null && npctargets.Count > 0)
			{
				Dictionary<string, object> npcd = new Dictionary<string, object>();
				npcd.Add("min", minnpcs);
				npcd.Add("max", maxnpcs);
				List<IList> npcs = new List<IList>();
				foreach(IWNPCData iwnpc in npctargets)
				{
					npcs.Add(iwnpc.Data);
				}
				npcd.Add("targets", npcs);
				d.Add("npcs", npcd);
			}
			
			return d;
		} 
		// Each key that is absent resets its field to the default, so reusing an object does not
		// keep earlier values.
		set {
			prefabid = SSTools.GetDictInt("id", value);
			if(value.Contains("dst"))
			{
				this.destinations = true;
				IList l = value["dst"] as IList;
				// If "dst" exists but is not a list, destinations is still set true and destassets
				// keeps its old contents.
				if(l != null)
				{
					if(destassets == null)
						destassets = new BetterList<int>();
					else destassets.Clear();
					
					foreach(object o in l)
					{
						// Entries are unboxed as long and then narrowed. A value boxed as int here
						// would throw InvalidCastException.
						destassets.Add((int)(long)o);
					}
				}
			} else {
				this.destinations = false;
				if(destassets != null)
					destassets.Clear();
			}
			
			if(value.Contains("alt"))
			{
				altitude = SSTools.GetDictInt("alt", value);
			} else {
				altitude = 0;
			}
			
			if(value.Contains("assets"))
			{
				IList assets_ = value["assets"] as IList;
				
				// The list is cleared before refilling. Each entry must be an IList, or the cast
				// throws.
				assets.Clear();
				
				foreach(object o in assets_)
				{
					IList lo = (IList)o;
					IWAssetData iwad = new IWAssetData();
					iwad.Data = lo;
					assets.Add(iwad);
				}
				
			} else {
				assets.Clear();
			}

			// The "targets" list is read in full. min and max fall back to zero only when the
			// whole "npcs" block is absent.
			if(value.Contains("npcs"))
			{
				IDictionary npcd = value["npcs"] as IDictionary;
				minnpcs = SSTools.GetDictInt("min", npcd);
				maxnpcs = SSTools.GetDictInt("max", npcd);
				IList npcs = npcd["targets"] as IList;
				if(npctargets == null)
				{
					npctargets = new BetterList<IWNPCData>();
				} else {
					npctargets.Clear();
				}
				
				foreach(object o in npcs)
				{
					IList lo = (IList)o;
					IWNPCData iwnpcd = new IWNPCData();
					iwnpcd.Data = lo;
					npctargets.Add(iwnpcd);
				}
				
			} else {
				minnpcs = 0;
				maxnpcs = 0;
				if(npctargets != null)
					npctargets.Clear();
			}
		}
	}
}
