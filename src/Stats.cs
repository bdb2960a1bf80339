using System.Collections;

/// <summary>
/// One session's statistics, read and written straight through the wrapped dictionary that the
/// profile keeps in its "stats" list.
/// </summary>
public class Stats
{
	private IDictionary _dict;

	public Stats(IDictionary dict)
	{
		_dict = dict;
	}

	public IDictionary Dict { get { return _dict; } }

	/// <summary>
	/// The dictionary as sent to the server.
	/// </summary>
	public object StatDict { get { return _dict; } }

	public int VehicleId
	{
		get { return SSTools.GetDictInt("vehicleid", _dict); }
		set { _dict["vehicleid"] = value; }
	}

	public int PlayTime
	{
		get { return SSTools.GetDictInt("playtime", _dict); }
		set { _dict["playtime"] = value; }
	}

	public int Distance
	{
		get { return SSTools.GetDictInt("distance", _dict); }
		set { _dict["distance"] = value; }
	}

	public float Fuel
	{
		get { return SSTools.GetDictFloat("fuel", _dict); }
		set { _dict["fuel"] = value; }
	}
}
