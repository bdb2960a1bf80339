/*
 * Defines a node of the traffic lane graph: Destinations are its outgoing lanes and Opposite is
 * the lane running the other way. It also keeps lazily created registries of the vehicles and
 * characters on it. TrafficSystem reads these to choose spawns, and FindPath searches the graph
 * breadth-first for a route between two waypoints.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class TrafficWaypoint : MonoBehaviour
{

    public float SpeedLimit = 50.0f;
    public TrafficWaypoint[] Destinations;
    public TrafficWaypoint[] AdditionalPriorities;
    public TrafficWaypoint   Opposite;
    public TurnDirection Turn;
    

    BetterList<TrafficLogic> _priorityVehicles;
    BetterList<SimpleTraffic> _simpleVehicles;
    HashSet<NPCAgent> _characters;
    bool _stop;

    /// <summary>
    /// Cached transform, filled on first use.
    /// </summary>
    Transform _transf;
    public Transform Transf
    {
        get
        {
            if (_transf == null)
                _transf = transform;
            return _transf;
        }
    }

    public bool Stop
    {
        get { return _stop; }
        set { _stop = value; }
    }

    /// <summary>
    /// Registry of TrafficLogic vehicles, created on first access, so this property never returns
    /// null; TrafficSystem.IsSafeSpawn reads it.
    /// </summary>
    public BetterList<TrafficLogic> Vehicles
    {
        get
        {
            if (_priorityVehicles == null)
                _priorityVehicles = new BetterList<TrafficLogic>();
            return _priorityVehicles;
        }
    }
    public BetterList<SimpleTraffic> SimpleVehicles
    {
        get
        {
            if (_simpleVehicles == null)
                _simpleVehicles = new BetterList<SimpleTraffic>();
            return _simpleVehicles;
        }
    }

	void Start()
	{
	}

    /// <summary>
    /// Picks a destination uniformly at random and returns null when there are none; the int
    /// overload of Random.Range excludes its upper bound, so every index can be chosen.
    /// </summary>
    public TrafficWaypoint GetNextWaypoint()
    {
        if (Destinations == null)
            return null;
        if (Destinations.Length == 0)
            return null;

        return Destinations[Random.Range(0, Destinations.Length)];
    }

	public void AddPriorityVehicle(TrafficLogic vehicle)
	{
		Vehicles.Add(vehicle);
	}
	public void RemovePriorityVehicle(TrafficLogic vehicle)
	{
		Vehicles.Remove(vehicle);
	}
    public int GetPriorityVehicleCount()
    {
        return Vehicles.Count;
    }

	public void AddSimpleVehicle(SimpleTraffic vehicle)
	{
		SimpleVehicles.Add(vehicle);
	}
	public void RemoveSimpleVehicle(SimpleTraffic vehicle)
	{
		SimpleVehicles.Remove(vehicle);
	}
	public int GetSimpleVehicleCount()
	{
		return SimpleVehicles.Count;
	}

	//npc characters managment api
	public void AddCharacter(NPCAgent agent)
	{
        Characters.Add(agent);
    }
    public void RemoveCharacter(NPCAgent agent)
	{
        Characters.Remove(agent);
	}

    public HashSet<NPCAgent> Characters
    {
        get
        {
            if (_characters == null)
                _characters = new HashSet<NPCAgent>();
            return _characters;
        }
    }

    public bool Connect()
    {
        return false;
    }

    /// <summary>
    /// Returns the waypoints from start to end inclusive, or null when start equals end or end
    /// cannot be reached.
    /// </summary>
    public static List<TrafficWaypoint> FindPath(TrafficWaypoint start, TrafficWaypoint end)
    {
        HashSet<TrafficWaypoint> _checked = new HashSet<TrafficWaypoint>();
        LinkedList<PathFinderData> _available = new LinkedList<PathFinderData>();
        _checked.Clear();
        _available.Clear();

        if (start == end) return null;

        _available.AddLast(new PathFinderData(null, start));
        return _FindPath(end, _checked, _available);
    }

    /// <summary>
    /// Breadth-first: new nodes are appended while the linked list is being iterated, so the loop
    /// visits them in order, and the first time end comes up the route has the fewest hops. A node
    /// is marked checked only when it is expanded, so it may be queued more than once. Example: A
    /// to B to C gives [A, B, C] after walking parents back and reversing.
    /// </summary>
    static List<TrafficWaypoint> _FindPath(TrafficWaypoint end, HashSet<TrafficWaypoint> _checked, LinkedList<PathFinderData> _available)
    {
        var c = _available.First;
        var path = new List<TrafficWaypoint>();

        for (; c != null; c = c.Next)
        {
            var x = c.Value;

            if (x.wp == end)
            {
                while (x != null)
                {
                    path.Add(x.wp);
                    x = x.parent;
                }
                path.Reverse();
                return path;
            }

            _checked.Add(x.wp);

            // A lane out of the loaded cells has no Destinations, or a null one.
            if (x.wp.Destinations == null) continue;
            foreach (var d in x.wp.Destinations)
            {
                if (d != null && !_checked.Contains(d))
                    _available.AddLast(new PathFinderData(x, d));
            }
        }
        return null;
    }

    #region PATHFINDER

    /// <summary>
    /// Search node: a waypoint plus the node it was reached from; a null parent marks the start.
    /// </summary>
    public class PathFinderData
    {
        public PathFinderData parent;
        public TrafficWaypoint wp;

        public PathFinderData(PathFinderData p, TrafficWaypoint w)
        {
            parent = p;
            wp = w;
        }
    }
    #endregion
}
