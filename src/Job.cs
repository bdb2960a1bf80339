/*
 * A delivery job built from a positional list: id, cargo id, name, weight, light-truck flag,
 * trailer and cargo type. It also carries destinations, a target list, progress, pickup and
 * company text set later. Target entries are read by position: [0] pickup port or destination, [1]
 * delivery port, [2] delivery destination, [3] map. More than one target marks the job as
 * international.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Job
{
	private int _id;
	private string _name;
	private bool _lightTruck;
	private int _trailer;
	private int _cargotype;
	private int _cargoid;
	private int _weight;
	private List<string> _targets;
	private int _progress;
	private string _pickup;
	private IList _data;

    public IList Data
	{
		get { return this._data; }
    }

	private BetterList<JobDestination> _destinations = new BetterList<JobDestination>();


	/// <summary>
	/// Numeric entries must be boxed longs. An empty list leaves every field at its default and
	/// Data null. A nonzero entry 4 means light truck.
	/// </summary>
	public Job(IList data)
	{
		if (data.Count > 0) {
			_data = data;
			_id = (int)(long)data [0];
			_cargoid = (int)(long)data [1];
			_name = data [2] as string;
			_weight = (int)(long)data [3];
			_lightTruck = (int)(long)data [4] != 0;
			_trailer = (int)(long)data [5];
			_cargotype = (int)(long)data [6];
		}
	}
	
	public BetterList<JobDestination> Destinations {
		get {
			return _destinations;
		}
	}
	
	public void AddDestination(JobDestination jd)
	{
		_destinations.Add(jd);
	}
	
	/// <summary>
	/// Indices at or past the destination count return null instead of throwing.
	/// </summary>
	public JobDestination GetDestination(int idx)
	{
		if (this._destinations.Count > idx)
			return this._destinations [idx];
		return null;
	}
	
	public int Weight {
		get {
			return _weight;
		}
	}
	
	public string Pickup {
		get { return _pickup; }
		set { _pickup = value; }
	}
	
	/// <summary>
	/// Drops everything from the last space in the first target, so "Port City 12" gives "Port
	/// City"; a target with no space is returned whole. PickupPort computes the same value.
	/// </summary>
	public string Destination {
		get {
			if (_targets.Count <= 0)
				return string.Empty;
            int lastSpace = _targets[0].LastIndexOf(" ");
            if (lastSpace >= 0)
                return _targets[0].Substring(0, lastSpace);
            return _targets[0];
		}
	}
	
	public bool International {
		get {
			// This is the only target accessor that tolerates an unset target list; it returns
			// false then.
			return null != this._targets && this._targets.Count > 1;
		}
	}
	
	public string PickupPort {
		get {
			if (_targets.Count <= 0)
				return string.Empty;
            int lastSpace = _targets[0].LastIndexOf(" ");
            if (lastSpace >= 0)
                return _targets[0].Substring(0, lastSpace);
			return _targets [0];
		}
	}
	
	public string DeliveryPort {
		get {
			if (_targets.Count > 1)
				return _targets [1];
			return string.Empty;
		}
	}
	
	public string DeliveryDestination {
		get {
			if (_targets.Count > 2)
				return _targets [2];
			return string.Empty;
		}
	}
	
	public string DeliveryMap {
		get {
			if (_targets.Count > 3)
				return _targets [3];
			return string.Empty;
		}
	}
	
	public List<string> TargetDestination {
		get { return _targets; }
		set { _targets = value; }
	}
	
	public int Progress {
		get { return _progress; }
		set { _progress = value; }
	}
	
	public int TrailerType {
		get { return _trailer; }
	}
	
	public int CargoType {
		get { return _cargotype; }
	}
	
	public bool LightTruck {
		get { return _lightTruck; }
	}
	
	public string Name {
		get { return _name; }
	}
	
	public int ID {
		get { return _id; }
	}
	
	public int CargoID {
		get { return _cargoid;}
	}
	
	public void ClearDestinations()
	{
		_destinations.Clear();
	}
	
	public string DestinationCompanyIcon { get; set; }

	public string DestinationCompany { get; set; }

}
