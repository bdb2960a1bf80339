/// <summary>
/// A traffic lane at a cell border: the side it lies on and its entry or exit waypoint.
/// </summary>
public class IWRoadData
{
	public IWDirection direction;
	public TrafficWaypoint waypoint;
}
