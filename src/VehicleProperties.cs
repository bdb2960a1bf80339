/*
 * Holds one vehicle's catalog data and the player's saved state for it, and works out its
 * effective stats. Engines, wheels, paints, pumps and upgrades come from child components, which
 * are looked up on first use and cached. Upgrades that are owned and not in the disabled list
 * override or add to shift time, final drive, gears, fuel use, tank size and torque. The Data
 * property turns the state into a dictionary that leaves out default values, and its setter reads
 * such a dictionary back. Wildfire state covers stored water, its suppressant concentration,
 * fires, map, spawn cell and two climate bits.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class VehicleProperties : MonoBehaviour
{
	public int ID;
	public string Name;
	public string IAPId;
	public int Price;
	public GameObject Prefab;
	public EngineData Engine;
	public GearboxData Gearbox;
	public float Tank;

	public PaintProperties CustomPaint;

	private int _dataIdx;
	private bool _owned;
	private int _activewheel;
	private int _activepaint;
	private int _activepump;
	private int _mileage;
	private EngineProperties[] _engines;
	private WheelProperties[] _wheels;
	private PaintProperties[] _paints;
	private PumpProperties[] _pumps;
	private UpgradeProperties[] _upgrades;

	private float _fuellevel = 100f;
	/// <summary>
	/// Five slots, indexed by casting an AccessoryType value to int.
	/// </summary>
	private int[] _accessories = new int[5];
	/// <summary>
	/// IDs of upgrades the player has switched off; DisableUpgrade never adds an ID twice.
	/// </summary>
	private BetterList<int> _disabledUpgrades = new BetterList<int>();
	/// <summary>
	/// Seat position values, each 0.5 by default; Data writes them only when at least one differs.
	/// </summary>
	private float[] _seatpos = new float[]{ 0.5f, 0.5f, 0.5f };

	//wildfire
	private int _fires;
	private string _spawncell;
	private string _map;
	private int _climate;
	private bool _ticket;
	private float _suppressant;
	private float _dirt = 1f;
	/// <summary>
	/// The starting value of 1000 equals the default WaterCapacity; Data also treats 1000, not
	/// WaterCapacity, as the value it does not need to save.
	/// </summary>
	private float _water = 1000f;
	private bool _indepot = true;
	public float WaterCapacity = 1000f;
	public float LPS = 10f;
	private IDictionary _state;
	
	private Color _customColor = Color.white;

	public float[] SeatPos { 
		get { return _seatpos; } 
		set { _seatpos = value; }
	}

	/// <summary>
	/// Always 0, so VehiclesSheet's comparison against the player's fires never locks a vehicle.
	/// </summary>
	public int UnlockValue { get { return 0;} }

	public Color CustomColor 
	{
		get { return _customColor; } 
		set { _customColor = value; }
	}

	/// <summary>
	/// Bit 1 set means inside and bit 2 set means snow, as SetClimate builds them; snow outdoors
	/// gives 2, so Snow and Outside are both true.
	/// </summary>
	public bool Snow { get { return (_climate & 2) > 0; } }
	public bool Outside { get { return (_climate & 1) == 0; } }
	public string SpawnCell { get { return _spawncell; } set { _spawncell = value; } }
	public float Dirt { get {return _dirt;} set {_dirt = value;}}
	public string WorldMap { get { return _map; } set { _map = value; } }
	public bool Ticket { get {return _ticket;} set{_ticket = value;} }
	public IDictionary State {get {return _state;} set {_state = value;}}
	public int Mileage { get { return _mileage; } set { _mileage = value; } }
	public float Water { get {return _water;} set {_water = value;} }
	public float Suppressant { get {return _suppressant;} set {_suppressant = value;} }
	public int Fires { get {return _fires;} set {_fires = value;} }
	public bool InDepot { get {return _indepot;} set {_indepot = value;}}

	public void FillWaterTank()
	{
		// _suppressant is a concentration, so the amount of suppressant is kept constant and
		// spread over the refilled water: 500 water at 0.2 holds 100, and refilling to 1000 gives
		// 0.1.
		float s = _suppressant * _water;
		_water = WaterCapacity;
		_suppressant = s / _water;
	}

	public int[] Accessories { get { return _accessories; } }
	public int DataIdx { get { return _dataIdx; } set { _dataIdx = value; } }
	
	public float Fuel
	{
		get { return _fuellevel; }
		set
		{
			// NaN is stored as 0, so Fuel never returns NaN.
			if (float.IsNaN(value))
				_fuellevel = 0;
			else
				_fuellevel = value;
		}		
	}
	
	public bool Owned { get { return _owned; } set { _owned = value; } }
	public int ActivePaint { get { return _activepaint; } set { _activepaint = value; } }
	public int ActiveWheel { get { return _activewheel; } set { _activewheel = value; } }
	public int ActivePump { get { return _activepump; } set { _activepump = value; } }
	
	public int GetAccessory(AccessoryType t)
	{
		return _accessories[(int)t];
	}
	
	public void SetAccessory(AccessoryType t, int id)
	{
		_accessories[(int)t] = id;
	}
	
	public EngineProperties[] Engines
	{
		get
		{
			// Children are searched on first use and again whenever the cached array is empty, so
			// a vehicle with no engines searches on every access; the other part arrays are cached
			// the same way.
			if (_engines == null || _engines.Length == 0)
				_engines = GetComponentsInChildren<EngineProperties>();
			return _engines;
		}
	}
	
	public EngineProperties GetEngine(int id)
	{
		foreach (EngineProperties ep in Engines)
			if (ep.ID == id)
				return ep;
		return null;
	}
	
	public UpgradeProperties[] Upgrades
	{
		get
		{
			if (_upgrades == null || _upgrades.Length == 0)
				_upgrades = GetComponentsInChildren<UpgradeProperties>();
			return _upgrades;
		}
	}
	
	public UpgradeProperties GetUpgrade(int id)
	{
		foreach (UpgradeProperties up in Upgrades)
			if (up.ID == id)
				return up;
		return null;		
	}

	public WheelProperties[] Wheels
	{
		get
		{
			if (_wheels == null || _wheels.Length == 0)
				_wheels = GetComponentsInChildren<WheelProperties>();
			return _wheels;
		}
	}
	
	public WheelProperties GetWheel(int id)
	{
		foreach (WheelProperties w in Wheels)
			if (w.ID == id)
				return w;

		// An unknown id falls back to wheel 0 and resets the active wheel. For example, an active
		// wheel of 7 that is not found becomes 0 and wheel 0 is returned. The result is null only
		// when wheel 0 is missing as well.
		if(id != 0)
		{
			_activewheel = 0;
			return GetWheel(0);
		}

		return null;
	}
	
	public WheelProperties GetWheel()
	{
		return GetWheel(_activewheel);
	}
	
	public PaintProperties GetPaint()
	{
		return GetPaint(_activepaint);
	}
	
	public PaintProperties GetPaint(int id)
	{
		foreach (PaintProperties p in Paints)
			if (p.ID == id)
				return p;

		// Same fallback as GetWheel: an unknown paint resets the active paint to 0.
		if(id != 0)
		{
			_activepaint = 0;
			return GetPaint(0);
		}
		
		return null;
	}
	
	public PaintProperties[] Paints
	{
		get
		{
			if (_paints == null || _paints.Length == 0)
				_paints = GetComponentsInChildren<PaintProperties>();
			return _paints;
		}
	}
		
	public float GetPumpPower()
	{
		// The vehicle's own LPS plus the LPS of each owned pump; a base of 10 with owned pumps of
		// 5 and 8 gives 23.
		float power = LPS;
		foreach (PumpProperties p in Pumps)
		{
			if (p.Owned)
				power += p.LPS;
		}
		return power;
	}
	
	public PumpProperties[] Pumps
	{
		get
		{
			if (_pumps == null || _pumps.Length == 0)
				_pumps = GetComponentsInChildren<PumpProperties>();
			return _pumps;
		}
	}
	
	public PumpProperties GetPump(int id)
	{
		foreach (PumpProperties p in Pumps)
			if (p.ID == id)
				return p;
		return null;
	}

	public float GetShiftTime()
	{
		// The gearbox values replace the base rather than adding to it, and the last enabled
		// upgrade in Upgrades order that has a gearbox wins; GetFinalDrive follows the same rule.
		float t = Gearbox.ShiftTime;
		for (int i = 0; i < Upgrades.Length; i++)
		{
			UpgradeProperties up = Upgrades[i];
			if (IsUpgradeEnabled(up))
				if (up.Gearbox != null)
					t = up.Gearbox.ShiftTime;
		}
		return t;
	}
	
	public float GetFinalDrive()
	{
		float f = Gearbox.FinalDrive;
		
		for (int i = 0; i < Upgrades.Length; i++)
		{
			UpgradeProperties up = Upgrades[i];
			if (IsUpgradeEnabled(up))
				if (up.Gearbox != null)
					f = up.Gearbox.FinalDrive;
		}
		return f;
	}
	
	public float[] GetGears()
	{
		float[] g = Gearbox.Gears;
		
		for (int i = 0; i < Upgrades.Length; i++)
		{
			UpgradeProperties up = Upgrades[i];
			if (IsUpgradeEnabled(up))
				if (up.Gearbox != null && up.Gearbox.Gears.Length > 2) //missing gearbox type
					g = up.Gearbox.Gears;
		}
		return g;
	}
	
	public float GetFuelConsumption()
	{
		// Unlike the gearbox values, engine fuel consumption adds up across all enabled upgrades.
		float fuelConsumption = Engine.FuelConsumption;
		for (int i = 0; i < Upgrades.Length; i++)
		{
			UpgradeProperties up = Upgrades[i];
			if (IsUpgradeEnabled(up))
				if (up.Engine != null)
					fuelConsumption += up.Engine.FuelConsumption;
		}
		return fuelConsumption;
	}
	
	public float GetTankCapacity()
	{
		float fuelTank = Tank;
		for (int i = 0; i < Upgrades.Length; i++)
		{
			UpgradeProperties up = Upgrades[i];
			// Every enabled upgrade adds its FuelTank, even an upgrade with no engine.
			if (IsUpgradeEnabled(up))
				   fuelTank += up.FuelTank;
		}
		return fuelTank;
	}
	
	public TorqueCurveData[] GetTorqueCurve()
	{
		// New points are built so that the additions below change only the returned array.
		TorqueCurveData[] torqueCurve = new TorqueCurveData[Engine.TorqueCurve.Length];
		for (int i = 0; i < torqueCurve.Length; i++)
		{
			torqueCurve[i] = new TorqueCurveData();
			torqueCurve[i].rpm = Engine.TorqueCurve[i].rpm;
			torqueCurve[i].torque = Engine.TorqueCurve[i].torque;
		}
		for (int i = 0; i < Upgrades.Length; i++)
		{
			UpgradeProperties up = Upgrades[i];
			if(IsUpgradeEnabled(up))
				if (up.Engine != null)
					for (int j = 0; j < torqueCurve.Length; j++)
					{
						// Each enabled engine upgrade adds its torque sampled at the base curve's
						// rpm values; a base of 200 at 3000 rpm with an upgrade giving 15 there
						// yields 215.
						torqueCurve[j].torque += up.Engine.GetTorqueAtRpm(torqueCurve[j].rpm);
					}
			
		}
		
		return torqueCurve;
	}
	
	public void DisableUpgrade(UpgradeProperties p)
	{
		if (!_disabledUpgrades.Contains(p.ID))
			_disabledUpgrades.Add(p.ID);
	}
	
	public void EnableUpgrade(UpgradeProperties p)
	{
		_disabledUpgrades.Remove(p.ID);
	}
	
	public bool IsUpgradeEnabled(UpgradeProperties p)
	{
		// An upgrade counts only when it is owned and not switched off, so unowned upgrades never
		// affect the stats.
		return p.Owned && !_disabledUpgrades.Contains(p.ID);
	}
	
	public object Data
	{
		get
		{
			// Only values that differ from the defaults are written. The setter changes most
			// fields only when their key is present, so a missing key keeps the current value
			// rather than restoring the default.
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("id", ID);
			if (_activewheel > 0)
				dict.Add("Wheel", _activewheel);
			if (_activepaint > 0)
				dict.Add("Paint", _activepaint);
			if (_activepump > 0)
				dict.Add("Pump", _activepump);
			if (_fuellevel != 100f)
				dict.Add("Fuel", _fuellevel);
			if (!String.IsNullOrEmpty(_spawncell))
				dict.Add("Spawn", _spawncell);
			if (!String.IsNullOrEmpty(_map))
				dict.Add("Map", _map);
			if (_ticket)
				dict.Add("ticket", 1);
			if (_climate > 0)
				dict.Add("Climate", _climate);
			if (_dirt < 1f)
				dict.Add("Dirt", (float)Math.Round(_dirt, 2));
			if (_customColor != Color.white)
				dict.Add("CustomColor", NGUIText.EncodeColor(_customColor));
			if (!_indepot)
				dict.Add("InDepot", _indepot);
			if (_water != 1000f)
				dict.Add("Water", _water);
			if (_suppressant > 0)
				dict.Add("Suppressant", _suppressant);
			if (_state != null)
				dict.Add("State", _state);
			if (_accessories[0] != 0 || _accessories[1] != 0 || 
			    _accessories[2] != 0 || _accessories[3] != 0 || _accessories[4] != 0)
				dict.Add("Accessories", _accessories);
			if (_disabledUpgrades.Count > 0) 
				dict.Add("DUpgrades", _disabledUpgrades.ToArray());
			if (_seatpos[0] != 0.5f || _seatpos[1] != 0.5f || _seatpos[2] != 0.5f) 
				dict.Add("Seat", _seatpos);
			
			return dict;
		}
		
		set
		{
			IDictionary dict = value as IDictionary;
			// id, Wheel, Paint and Pump are read whether or not their keys are present; every
			// other field is read only when its key exists.
			ID = SSTools.GetDictInt("id", dict);
			_activewheel = SSTools.GetDictInt("Wheel", dict);
			_activepaint = SSTools.GetDictInt("Paint", dict);
			_activepump = SSTools.GetDictInt("Pump", dict);
			if (dict.Contains("Fuel"))
				_fuellevel = SSTools.GetDictFloat("Fuel", dict);
			
			if(dict.Contains("Climate"))
				_climate = SSTools.GetDictInt("Climate", dict);
			if(dict.Contains ("State"))
				_state = dict["State"] as IDictionary;
			if(dict.Contains ("Spawn"))
				_spawncell = dict["Spawn"] as string;
			if(dict.Contains ("Map"))
				_map = dict["Map"] as string;
			if(dict.Contains ("ticket"))
				_ticket = SSTools.GetDictInt("ticket", dict) == 1;
			if(dict.Contains ("Dirt"))
				_dirt = SSTools.GetDictFloat("Dirt", dict);
			if(dict.Contains ("CustomColor"))
				_customColor = NGUIText.ParseColor(SSTools.GetDictString("CustomColor", dict), 0);
			if(dict.Contains ("InDepot"))
				_indepot = SSTools.GetDictBool("InDepot", dict);
			if(dict.Contains ("Water"))
				_water = SSTools.GetDictFloat("Water", dict);
			if(dict.Contains ("Suppressant"))
				_suppressant = SSTools.GetDictFloat("Suppressant", dict);

			if(dict.Contains("Accessories"))
			{
				IList acc = dict["Accessories"] as IList;
				for (int i = 0; i < _accessories.Length; i++)
				{
					if (i >= acc.Count)
						break;
					
					// Each element is unboxed as long before it is narrowed to int, so the stored
					// numbers must be 64-bit integers. Elements beyond the fifth are ignored, and
					// a shorter list leaves the remaining slots unchanged.
					_accessories[i] = (int)((long)acc[i]);

				}
			}
			
			if (dict.Contains("DUpgrades"))
			{
				// The disabled list is replaced only when the key is present; otherwise the
				// current list stays.
				_disabledUpgrades.Clear();
				IList list = dict["DUpgrades"] as IList;
				for(int i = 0; i < list.Count; i++)
				{
					_disabledUpgrades.Add((int)((long)list[i]));
				}
			}
			
			if (dict.Contains("Seat"))
			{
				IList arr = dict["Seat"] as IList;
				if (arr != null && arr.Count > 2)
				{
					_seatpos[0] = (float)Convert.ToDouble(arr[0]);
					_seatpos[1] = (float)Convert.ToDouble(arr[1]);
					_seatpos[2] = (float)Convert.ToDouble(arr[2]);
				}
			}
		}
	}
	
	public void SetClimate(bool snow, bool outside)
	{
		// For example, indoors with snow gives 1 + 2 = 3.
		_climate = 0;
		if (!outside)
			_climate++;
		if (snow)
			_climate+=2;
	}

	public void CopyUnlocks()
	{
	}
}
