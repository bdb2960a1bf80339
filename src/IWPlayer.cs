using UnityEngine;

/// <summary>
/// Added to the player's vehicle. Follows the traffic waypoints the vehicle drives over and
/// reports to IWManager whenever they lead into another cell.
/// </summary>
public class IWPlayer : MonoBehaviour
{
	private static IWPlayer _instance;

	private Transform _transf;
	private IWCell _cell;
	private IWCell _reportedCell;
	private TrafficWaypoint _waypoint;

	public static IWPlayer Instance { get { return _instance; } }

	public Transform Transf
	{
		get
		{
			if (_transf == null)
				_transf = transform;
			return _transf;
		}
	}

	public IWCell Cell { get { return _cell; } }
	public TrafficWaypoint Waypoint { get { return _waypoint; } }

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	/// <summary>
	/// Places the player in its spawn cell. The cell is reported with the first waypoint driven
	/// over, so listeners see the drive begin.
	/// </summary>
	public void Initialize(IWCell cell, TrafficWaypoint spawnWaypoint)
	{
		_cell = cell;
		_waypoint = spawnWaypoint;
		_reportedCell = null;
	}

	void OnTriggerEnter(Collider col)
	{
		TrafficWaypoint tw = col.GetComponent<TrafficWaypoint>();
		if (tw == null || tw == _waypoint)
			return;
		// As for the vehicle, a waypoint counts only when it faces within 90 degrees of the heading.
		if (Vector3.Angle(Transf.forward, tw.Transf.forward) >= 90f)
			return;

		_waypoint = tw;
		IWCell cell = tw.GetComponentInParent<IWCell>();
		if (cell == null || cell == _reportedCell)
			return;
		_cell = cell;
		_reportedCell = cell;
		if (IWManager.Instance != null)
			IWManager.Instance.UpdatePlayerCell(cell, tw);
	}
}
