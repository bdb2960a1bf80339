/*
 * Builds the game's catalog: vehicle and depot components under this object, plus fire-object
 * records read from a JSON resource and indexed by number and by category. Initialize runs in
 * Awake, and the Vehicles and DepotMods properties rerun it if their arrays are missing or empty.
 * GetItem and GetItemPrice search depot mods first, then each vehicle's paints, wheels, upgrades,
 * pumps and its prefab's accessories. Counting and IAP lock or unlock visit the same vehicle
 * parts, and Data moves vehicle state and FOD data to and from a plain dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameDataProperties : MonoBehaviour {

	VehicleProperties[] _vehicles;
	/// <summary>
	/// Indexed by vehicle ID and holding the vehicle's position in _vehicles; it has one slot more
	/// than the vehicle count, so IDs must fall between 0 and that count.
	/// </summary>
	int[] _vehicleidmap;
	DepotProperties[] _depotmods;
	IDictionary _foddata;

	Dictionary<int,FireObjectData> _fodmap = new Dictionary<int,FireObjectData>();
	BetterList<FireObjectData> _cat1fod = new BetterList<FireObjectData>();
	BetterList<FireObjectData> _cat2fod = new BetterList<FireObjectData>();
	BetterList<FireObjectData> _cat3fod = new BetterList<FireObjectData>();

	public void Initialize() {
		_vehicles = GetComponentsInChildren<VehicleProperties>();
		_vehicleidmap = new int[_vehicles.Length+1];
		for( int i=0;i<_vehicles.Length;i++ ) {
			_vehicles[i].DataIdx = i;
			_vehicleidmap[_vehicles[i].ID] = i;
		}
		_depotmods = GetComponentsInChildren<DepotProperties>();
		string jsonpath = "FESData.json";
		// Resources.Load takes a path without extension, so "FESData.json" becomes "FESData".
		jsonpath = jsonpath.Substring(0,jsonpath.LastIndexOf("."));
		TextAsset text = Resources.Load(jsonpath) as TextAsset;
		jsonpath = text.text;
		// Clearing first makes a repeat Initialize rebuild the tables instead of adding to them.
		_fodmap.Clear();
		_cat1fod.Clear();
		_cat2fod.Clear();
		_cat3fod.Clear();
		// The JSON is an object with numeric string keys and array values handed to
		// FireObjectData. Two keys that parse to the same number, such as "1" and "01", make Add
		// throw.
		IDictionary d = MiniJSONSS.Json.Deserialize(jsonpath) as IDictionary;
		foreach( string num in d.Keys ) {
			IList l = d[num] as IList;
			int n = int.Parse(num);
			FireObjectData fod = new FireObjectData(n,l);
			_fodmap.Add(n,fod);
			// Records of any other category are reachable by number but never picked at random.
			if( fod.Category==(int)FireCategory.eSimple ) _cat1fod.Add(fod);
			if( fod.Category==(int)FireCategory.eNormal ) _cat2fod.Add(fod);
			if( fod.Category==(int)FireCategory.eDifficult ) _cat3fod.Add(fod);
		}
	}

	/// <summary>
	/// Random.Range with ints excludes its upper bound, so every index can be picked; a category
	/// outside the three falls back to the simple list.
	/// </summary>
	public FireObjectData GetFireObjectData( FireCategory cat ) {
		if( cat==FireCategory.eSimple ) {
			return _cat1fod[Random.Range(0,_cat1fod.Count)];
		}
		else if( cat==FireCategory.eNormal ) {
			return _cat2fod[Random.Range(0,_cat2fod.Count)];
		}
		else if( cat==FireCategory.eDifficult ) {
			return _cat3fod[Random.Range(0,_cat3fod.Count)];
		}
		return _cat1fod[Random.Range(0,_cat1fod.Count)];
	}

	public FireObjectData GetFireObjectDataNum( int num ) {
		if( _fodmap.ContainsKey(num) ) {
			return _fodmap[num];
		}
		return null;
	}

	public VehicleProperties[] Vehicles {
		get {
			// An empty array also triggers Initialize, which rereads the JSON and rebuilds the
			// fire-object tables.
			if( _vehicles==null || _vehicles.Length==0 ) {
				Initialize();
			}
			return _vehicles;
		}
	}

	public VehicleProperties GetVehicle( int id ) {
		if( id<0 ) return null;
		return _vehicles[_vehicleidmap[id]];
	}

	public DepotProperties[] DepotMods {
		get {
			if( _depotmods==null || _depotmods.Length==0 ) {
				Initialize();
			}
			return _depotmods;
		}
	}

	public DepotProperties GetDepotMod( int id ) {
		foreach( DepotProperties dp in DepotMods ) {
			if( dp.ID==id ) return dp;
		}
		return null;
	}

	public IDictionary FodData {
		get { return _foddata; }
		set { _foddata = value; }
	}

	public object Data {
		get {
			Dictionary<string,object> data = new Dictionary<string,object>();
			List<object> vehlist = new List<object>();
			foreach( VehicleProperties v in Vehicles ) {
				object vdata = v.Data;
				if( (vdata as IDictionary).Keys.Count>1 ) {
					vehlist.Add(vdata); //Don't save default vehicles!!
				}
			}
			data.Add("Vehicles",vehlist);
			// An empty FOD dictionary is left out of the result.
			if( _foddata!=null && _foddata.Count>0 ) {
				data.Add("FOD",_foddata);
			}
			return data;
		}
		set {
			// Expects a Dictionary<string,object> with a "Vehicles" list whose entries each carry
			// an "id"; the whole entry goes to that vehicle, and vehicles not listed keep their
			// data. Without an "FOD" key the current FOD data stays.
			Dictionary<string,object> data = value as Dictionary<string,object>;
			IList vehlist = data["Vehicles"] as IList;
			foreach( object o in vehlist ) {
				IDictionary m = o as IDictionary;
				int id = SSTools.GetDictInt("id",m);
				Vehicles[_vehicleidmap[id]].Data = o;
			}
			if( data.ContainsKey("FOD") ) {
				_foddata = data["FOD"] as IDictionary;
			}
		}
	}

	/// <summary>
	/// Any active paint, wheel, pump or accessory the local player does not hold is reset to 0, and
	/// the result tells whether anything was reset. Accessory slots are visited by index, each cast
	/// to AccessoryType.
	/// </summary>
	public bool UpdateActiveItems() {
		LocalPlayer local = LocalPlayer.Instance();
		bool changed = false;
		foreach( VehicleProperties v in Vehicles ) {
			if( !local.IsItem(v.ActivePaint) ) {
				v.ActivePaint = 0; //Default
				changed = true;
			}
			if( !local.IsItem(v.ActiveWheel) ) {
				v.ActiveWheel = 0; //Default
				changed = true;
			}
			if( !local.IsItem(v.ActivePump) ) {
				v.ActivePump = 0; //Default
				changed = true;
			}
			for( int i=0;i<v.Accessories.Length;i++ ) {
				if( !local.IsItem(v.GetAccessory((AccessoryType)i)) ) {
					v.SetAccessory((AccessoryType)i,0); //0 for default
					changed = true;
				}
			}
		}
		return changed;
	}

	/// <summary>
	/// The first match in search order wins, so an ID reused across kinds returns the earlier
	/// price; 0 means either no match or an item priced 0.
	/// </summary>
	public int GetItemPrice( int id ) {
		foreach( DepotProperties p in DepotMods ) {
			if( p.ID==id ) return p.Price;
		}
		foreach( VehicleProperties p in Vehicles ) {
			foreach( PaintProperties pp in p.Paints ) {
				if( pp.ID==id ) return pp.Price;
			}
			foreach( WheelProperties pp in p.Wheels ) {
				if( pp.ID==id ) return pp.Price;
			}
			foreach( UpgradeProperties pp in p.Upgrades ) {
				if( pp.ID==id ) return pp.Price;
			}
			foreach( PumpProperties pp in p.Pumps ) {
				if( pp.ID==id ) return pp.Price;
			}
			VehicleInputManager input = p.Prefab.GetComponent<VehicleInputManager>();
			foreach( AccessoryProperties pp in input.Accessories ) {
				if( pp.ID==id ) return pp.Price;
			}
		}
		return 0;
	}

	/// <summary>
	/// Vehicles count against the overall fire total, owned or not; parts count only on owned
	/// vehicles and unlock against that vehicle's own Fires. With funds 500 and a vehicle at 3
	/// fires, a paint unlocking at 2 and priced 400 counts, but one unlocking at 4 does not.
	/// </summary>
	public int AvailableItemCount( int funds, int fires ) {
		int count = 0;
		foreach( VehicleProperties p in Vehicles ) {
			if( p.UnlockValue<=fires && p.Price<=funds ) count++;
			if( !p.Owned ) continue;
			foreach( PaintProperties pp in p.Paints ) {
				if( pp.UnlockValue<=p.Fires && pp.Price<=funds ) count++;
			}
			foreach( WheelProperties pp in p.Wheels ) {
				if( pp.UnlockValue<=p.Fires && pp.Price<=funds ) count++;
			}
			foreach( UpgradeProperties pp in p.Upgrades ) {
				if( pp.UnlockValue<=p.Fires && pp.Price<=funds ) count++;
			}
			foreach( PumpProperties pp in p.Pumps ) {
				if( pp.UnlockValue<=p.Fires && pp.Price<=funds ) count++;
			}
			VehicleInputManager input = p.Prefab.GetComponent<VehicleInputManager>();
			foreach( AccessoryProperties pp in input.Accessories ) {
				if( pp.UnlockValue<=p.Fires && pp.Price<=funds ) count++;
			}
		}
		return count;
	}

	public object GetItem( int id ) {
		foreach( DepotProperties p in DepotMods ) {
			if( p.ID==id ) return p;
		}
		foreach( VehicleProperties p in Vehicles ) {
			foreach( PaintProperties pp in p.Paints ) {
				if( pp.ID==id ) return pp;
			}
			foreach( WheelProperties pp in p.Wheels ) {
				if( pp.ID==id ) return pp;
			}
			foreach( UpgradeProperties pp in p.Upgrades ) {
				if( pp.ID==id ) return pp;
			}
			foreach( PumpProperties pp in p.Pumps ) {
				if( pp.ID==id ) return pp;
			}
			VehicleInputManager input = p.Prefab.GetComponent<VehicleInputManager>();
			foreach( AccessoryProperties pp in input.Accessories ) {
				if( pp.ID==id ) return pp;
			}
		}
		return null;
	}

	void Awake() {
		// The object survives scene loads.
		DontDestroyOnLoad(gameObject);
		Initialize();
	}

	/// <summary>
	/// Every match is applied, not only the first: a vehicle with this IAPId becomes owned and each
	/// matching part is added to the player's items. LockLocalIap undoes the same steps.
	/// </summary>
	public void UnlockLocalIap( string id, LocalPlayer local ) {
		foreach( VehicleProperties p in Vehicles ) {
			if( p.IAPId==id ) {
				p.Owned = true;
			}
			foreach( PaintProperties pp in p.Paints ) {
				if( pp.IAPId==id ) local.AddItem(pp.ID);
			}
			foreach( UpgradeProperties pp in p.Upgrades ) {
				if( pp.IAPId==id ) local.AddItem(pp.ID);
			}
			foreach( WheelProperties pp in p.Wheels ) {
				if( pp.IAPId==id ) local.AddItem(pp.ID);
			}
			foreach( PumpProperties pp in p.Pumps ) {
				if( pp.IAPId==id ) local.AddItem(pp.ID);
			}
			VehicleInputManager input = p.Prefab.GetComponent<VehicleInputManager>();
			foreach( AccessoryProperties pp in input.Accessories ) {
				if( pp.IAPId==id ) local.AddItem(pp.ID);
			}
		}
	}

	public void LockLocalIap( string id, LocalPlayer local ) {
		foreach( VehicleProperties p in Vehicles ) {
			if( p.IAPId==id ) {
				p.Owned = false;
			}
			foreach( PaintProperties pp in p.Paints ) {
				if( pp.IAPId==id ) local.RemoveItem(pp.ID);
			}
			foreach( UpgradeProperties pp in p.Upgrades ) {
				if( pp.IAPId==id ) local.RemoveItem(pp.ID);
			}
			foreach( WheelProperties pp in p.Wheels ) {
				if( pp.IAPId==id ) local.RemoveItem(pp.ID);
			}
			foreach( PumpProperties pp in p.Pumps ) {
				if( pp.IAPId==id ) local.RemoveItem(pp.ID);
			}
			VehicleInputManager input = p.Prefab.GetComponent<VehicleInputManager>();
			foreach( AccessoryProperties pp in input.Accessories ) {
				if( pp.IAPId==id ) local.RemoveItem(pp.ID);
			}
		}
	}

}
