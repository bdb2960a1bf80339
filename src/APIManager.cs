using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The game's server, answered in-process: each URL has a handler that reads the request keys,
/// changes the server state and fills the reply. The state is saved with the game under "LS".
/// </summary>
public class APIManager
{
	public delegate void _ResponseCallback(APIResponse r);

	/// <summary>
	/// Fills the reply and returns an error code, or null on success.
	/// </summary>
	private delegate string _Handler(Dictionary<string, object> data, Dictionary<string, object> reply);

	// The server's own values: starting funds, rewards, the refund share and the default profile name.
	public const int StartFunds = 5000;
	public const int AdValue = 250;
	/// <summary>
	/// Funds for a fire per point of its category (1, 2 or 4), paid in full when put out at once.
	/// </summary>
	public const int FireReward = 1000;
	/// <summary>
	/// Seconds after which a fire pays only FireRewardMin of its reward.
	/// </summary>
	public const int FireRewardTime = 900;
	public const float FireRewardMin = 0.25f;
	public const float SellRefund = 0.5f;
	public const string DefaultName = "Fire Engine I";

	// The values LocalPlayer starts with.
	public const float FuelPrice = 1f;
	public const float SuppressantPrice = 1.56f;
	public const float TimeOfDay = 0.5f;
	public const int DayLength = 1200;

	private static readonly Dictionary<string, int> PackFunds = new Dictionary<string, int>
	{
		{ "com.jallerel.fes.5k", 5000 },
		{ "com.jallerel.fes.12k", 12000 },
		{ "com.jallerel.fes.30k", 30000 },
		{ "com.jallerel.fes.100k", 100000 }
	};

	private static APIManager _instance;

	private Dictionary<string, _Handler> _handlers = new Dictionary<string, _Handler>();
	private Dictionary<string, object> _state = new Dictionary<string, object>();
	private string _offset;

	private APIManager()
	{
		ResetObmetro();
		_handlers["/save/"] = SaveProfile;
		_handlers["/introduce/"] = Introduce;
		_handlers["/putsave/"] = PutSave;
		_handlers["/getsave/"] = GetSave;
		_handlers["/stats/"] = TakeStats;
		_handlers["/buyvehicle/"] = BuyVehicle;
		_handlers["/sellvehicle/"] = SellVehicle;
		_handlers["/buyitem/"] = BuyItem;
		_handlers["/buyfuel/"] = (d, r) => Refill(d, r, FuelPrice);
		_handlers["/buysuppressant/"] = (d, r) => Refill(d, r, SuppressantPrice);
		_handlers["/pay/"] = Pay;
		_handlers["/ad/"] = Ad;
		_handlers["/offer/"] = Offer;
		_handlers["/rate/"] = Rate;
		_handlers["/fire/"] = Fire;
		_handlers["/devadd/"] = DevAdd;
		_handlers["/iap/"] = Iap;
		_handlers["/refundiap/"] = RefundIap;
	}

	public static APIManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new APIManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Salt mixed into the save checksums of this session.
	/// </summary>
	public string Offset { get { return _offset; } }

	/// <summary>
	/// Seconds the oldest open request has waited; requests are answered at once, so always 0.
	/// </summary>
	public float WaitTime { get { return 0f; } }

	/// <summary>
	/// Starts a new session salt; called before the game introduces itself.
	/// </summary>
	public void ResetObmetro()
	{
		_offset = NewKey();
	}

	/// <summary>
	/// Answers before returning. An unknown URL answers "errUnknown".
	/// </summary>
	public void SendRequest(string url, Dictionary<string, object> data, _ResponseCallback callback, object context = null)
	{
		var reply = new Dictionary<string, object>();
		_Handler handler;
		string error = _handlers.TryGetValue(url, out handler) ? handler(data, reply) : "errUnknown";
		// Through JSON, so callers get a server reply's shapes: long, double, List<object>.
		string text = MiniJSONSS.Json.Serialize(reply);
		if (callback != null)
		{
			var dict = MiniJSONSS.Json.Deserialize(text) as IDictionary;
			callback(new APIResponse(new APIRequest(url, data), callback, context, error, dict, text));
		}
	}

	public object Serialize()
	{
		return _state;
	}

	public void Deserialize(IDictionary d)
	{
		var state = new Dictionary<string, object>();
		if (d != null)
		{
			foreach (DictionaryEntry e in d)
			{
				state[(string)e.Key] = e.Value;
			}
		}
		_state = state;
	}

	/// <summary>
	/// Every part the catalogue sells besides the vehicles, in GameDataProperties.GetItem's order:
	/// depot mods (no Owner), then each vehicle's paints, wheels, upgrades, pumps and accessories.
	/// Requires is the id of the upgrade or pump it depends on, or -1.
	/// </summary>
	internal static IEnumerable<(VehicleProperties Owner, int ID, string IAPId, string Name, int Price, int Unlock, int Requires)> Parts(GameDataProperties gdp)
	{
		if (!gdp)
		{
			yield break;
		}
		foreach (DepotProperties p in gdp.DepotMods)
		{
			yield return (null, p.ID, p.IAPId, p.Name, p.Price, p.UnlockValue, -1);
		}
		foreach (VehicleProperties v in gdp.Vehicles)
		{
			foreach (PaintProperties p in v.Paints)
			{
				yield return (v, p.ID, p.IAPId, p.Name, p.Price, p.UnlockValue, -1);
			}
			foreach (WheelProperties p in v.Wheels)
			{
				yield return (v, p.ID, p.IAPId, p.Name, p.Price, p.UnlockValue, -1);
			}
			foreach (UpgradeProperties p in v.Upgrades)
			{
				yield return (v, p.ID, p.IAPId, p.Name, p.Price, p.UnlockValue, p.DependsOn ? p.DependsOn.ID : -1);
			}
			foreach (PumpProperties p in v.Pumps)
			{
				yield return (v, p.ID, p.IAPId, p.Name, p.Price, p.UnlockValue, p.DependsOn ? p.DependsOn.ID : -1);
			}
			foreach (AccessoryProperties p in v.Prefab.GetComponent<VehicleInputManager>().Accessories)
			{
				yield return (v, p.ID, p.IAPId, p.Name, p.Price, p.UnlockValue, -1);
			}
		}
	}

	// Handlers

	string SaveProfile(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		// No id, or one this server does not hold, registers a new profile.
		if (!data.ContainsKey("id") || Check(data) != null)
		{
			NewProfile(SSTools.GetDictString("uniqueid", data));
		}
		if (data.ContainsKey("name"))
		{
			_state["name"] = data["name"];
		}
		Answer(reply, "id", "name", "uniqueid", "savekey");
		return null;
	}

	string Introduce(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		string error = Check(data);
		if (error != null)
		{
			return error;
		}
		if (SSTools.GetDictString("uniqueid", data) != Str("uniqueid"))
		{
			return "errNoAccess";
		}
		_state["token"] = NewKey();
		Answer(reply, "funds", "jobs", "token", "savekey", "items", "vehicles", "iap", "freeiap");
		reply["fuelprice"] = FuelPrice;
		reply["advalue"] = AdValue;
		reply["statserial"] = _state["serial"];
		reply["secure"] = false;
		reply["timeofday"] = TimeOfDay;
		reply["daylength"] = DayLength;
		return null;
	}

	string PutSave(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		return Check(data) ?? (KeepSave(data) ? null : "errSave");
	}

	string GetSave(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		if (Check(data) != null)
		{
			return "errNoAccess";
		}
		string save = Str("save");
		Answer(reply, "savekey");
		reply["flags"] = 0;
		reply["save"] = SSTools.GetBase64(Encoding.UTF8.GetBytes(save));
		reply["ss"] = LocalPlayer.GetSaveSerial(save, "SS", _offset);
		return null;
	}

	/// <summary>
	/// Takes one session's stats (its distance goes on the vehicle's mileage) when sent with the
	/// profile's current serial, and answers the next serial.
	/// </summary>
	string TakeStats(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		string error = Check(data);
		if (error != null)
		{
			return error;
		}
		if (SSTools.GetDictInt("serial", data) != Int("serial"))
		{
			return "errSerial";
		}
		IDictionary stats = data["stats"] as IDictionary;
		IList row = Row(SSTools.GetDictInt("vehicleid", stats));
		if (row == null)
		{
			return "errNoVehicle";
		}
		row[2] = (long)(System.Convert.ToInt32(row[2]) + SSTools.GetDictInt("distance", stats));
		KeepSave(data);
		_state["serial"] = (long)(Int("serial") + 1);
		Answer(reply, "serial");
		return null;
	}

	string BuyVehicle(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		string error = Check(data);
		VehicleProperties v = Catalogue().GetVehicle(SSTools.GetDictInt("itemid", data));
		if (error != null || v == null)
		{
			return error ?? "errNoItem";
		}
		if (Row(v.ID) != null)
		{
			return "errOwned";
		}
		// A negative price is sold only for real money.
		if (v.Price < 0 || v.UnlockValue > Int("jobs"))
		{
			return "errLocked";
		}
		if (v.Price > Int("funds"))
		{
			return "errNoFunds";
		}
		AddFunds(-v.Price);
		ListOf("vehicles").Add(NewRow(v.ID));
		Answer(reply, "funds");
		reply["itemid"] = v.ID;
		return null;
	}

	string SellVehicle(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		string error = Check(data);
		VehicleProperties v = Catalogue().GetVehicle(SSTools.GetDictInt("itemid", data));
		IList row = v ? Row(v.ID) : null;
		if (error != null || row == null)
		{
			return error ?? "errNoItem";
		}
		// The player always keeps one vehicle.
		if (ListOf("vehicles").Count == 1)
		{
			return "errLastVehicle";
		}
		ListOf("vehicles").Remove(row);
		AddFunds(Mathf.RoundToInt(Mathf.Max(v.Price, 0) * SellRefund));
		Answer(reply, "funds");
		reply["itemid"] = v.ID;
		return null;
	}

	/// <summary>
	/// A vehicle's part unlocks by that vehicle's fires, a depot mod by all fires; a pump or an
	/// upgrade also needs the one it depends on. An owned item may be bought again (the custom
	/// paint, for a new colour).
	/// </summary>
	string BuyItem(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		string error = Check(data);
		if (error != null)
		{
			return error;
		}
		int id = SSTools.GetDictInt("itemid", data);
		foreach (var p in Parts(Catalogue()))
		{
			if (p.ID != id)
			{
				continue;
			}
			if (p.Price < 0 || p.Unlock > (p.Owner ? Fires(p.Owner.ID) : Int("jobs")) || (p.Requires >= 0 && !ListOf("items").Contains((long)p.Requires)))
			{
				return "errLocked";
			}
			if (p.Price > Int("funds"))
			{
				return "errNoFunds";
			}
			AddFunds(-p.Price);
			AddItem(id);
			Answer(reply, "funds");
			reply["itemid"] = id;
			return null;
		}
		return "errNoItem";
	}

	/// <summary>
	/// Fuel or suppressant, amount in thousandths of a litre: paid at the price, or free up to what
	/// the ad value buys.
	/// </summary>
	string Refill(Dictionary<string, object> data, Dictionary<string, object> reply, float price)
	{
		string error = Check(data);
		if (error != null)
		{
			return error;
		}
		int amount = SSTools.GetDictInt("amount", data);
		if (SSTools.GetDictBool("funds", data))
		{
			int cost = Mathf.RoundToInt(amount / 1000f * price);
			if (cost > Int("funds"))
			{
				return "errNoFunds";
			}
			AddFunds(-cost);
		}
		else
		{
			amount = Mathf.Min(amount, Mathf.RoundToInt(AdValue / price * 1000f));
		}
		Answer(reply, "funds");
		reply["amount"] = amount;
		return null;
	}

	string Pay(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		string error = Check(data);
		if (error != null)
		{
			return error;
		}
		int amount = SSTools.GetDictInt("amount", data);
		if (amount > Int("funds"))
		{
			return "errNoFunds";
		}
		AddFunds(-amount);
		Answer(reply, "token", "funds");
		return null;
	}

	/// <summary>
	/// A watched ad: it pays for the service when consumed, else it adds the ad value to a reward.
	/// </summary>
	string Ad(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		string error = Check(data);
		if (error != null)
		{
			return error;
		}
		if (!SSTools.GetDictBool("consume", data))
		{
			AddFunds(AdValue);
		}
		Answer(reply, "token", "funds");
		return null;
	}

	/// <summary>
	/// Offer 1 is funds; offers 2 (burn garbage) and 3 (car wash) are done by the game.
	/// </summary>
	string Offer(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		string error = Check(data);
		if (error != null)
		{
			return error;
		}
		int type = SSTools.GetDictInt("type", data);
		if (type == 1)
		{
			AddFunds(AdValue);
		}
		Answer(reply, "funds");
		reply["type"] = type;
		return null;
	}

	string Rate(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		string error = Check(data);
		if (error != null)
		{
			return error;
		}
		if (SSTools.GetDictBool("rated", _state))
		{
			return "errRated";
		}
		_state["rated"] = true;
		AddFunds(AdValue * 5);	// as RateUI offers it
		Answer(reply, "funds");
		return null;
	}

	string Fire(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		string error = Check(data);
		if (error != null)
		{
			return error;
		}
		IList row = Row(SSTools.GetDictInt("vid", data));
		GameDataProperties gdp = Catalogue();
		FireObjectData fod = gdp ? gdp.GetFireObjectDataNum(SSTools.GetDictInt("nr", data)) : null;
		if (row == null || fod == null)
		{
			return row == null ? "errNoVehicle" : "errNoFire";
		}
		float share = Mathf.Clamp(1f - SSTools.GetDictInt("time", data) / (float)FireRewardTime, FireRewardMin, 1f);
		AddFunds(Mathf.RoundToInt(FireReward * fod.Category * share));
		return AddFires(row, 1, reply);
	}

	string DevAdd(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		IList row = Row(SSTools.GetDictInt("vid", data));
		if (row == null)
		{
			return "errNoVehicle";
		}
		AddFunds(SSTools.GetDictInt("funds", data));
		return AddFires(row, SSTools.GetDictInt("fires", data), reply);
	}

	string Iap(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		string error = Check(data);
		if (error != null)
		{
			return error;
		}
		string iapid = SSTools.GetDictString("iapid", data);
		Product product = IAPManager.Instance.GetProduct(iapid);
		if (product == null || !product.hasReceipt)
		{
			return "errIAPReceipt";
		}
		Grant(iapid, true);
		Answer(reply, "funds", "items", "vehicles");
		reply["iapid"] = iapid;
		return null;
	}

	string RefundIap(Dictionary<string, object> data, Dictionary<string, object> reply)
	{
		string error = Check(data);
		if (error != null)
		{
			return error;
		}
		string iapid = SSTools.GetDictString("iapid", data);
		if (!ListOf("iap").Contains(iapid))
		{
			return "errNoItem";
		}
		Grant(iapid, false);
		Answer(reply, "items", "vehicles", "iap");
		return null;
	}

	// State

	/// <summary>
	/// A fresh profile: the starting funds and the catalogue's free vehicle.
	/// </summary>
	void NewProfile(string uniqueid)
	{
		var vehicles = new List<object>();
		GameDataProperties gdp = Catalogue();
		if (gdp)
		{
			foreach (VehicleProperties v in gdp.Vehicles)
			{
				if (v.Price == 0)
				{
					vehicles.Add(NewRow(v.ID));
					break;
				}
			}
		}
		_state = new Dictionary<string, object>
		{
			{ "id", (long)Int("id") + 1 },
			{ "name", DefaultName },
			{ "uniqueid", string.IsNullOrEmpty(uniqueid) ? NewKey() : uniqueid },
			{ "savekey", NewKey() },
			{ "token", "" },
			{ "funds", (long)StartFunds },
			{ "jobs", 0L },
			{ "items", new List<object>() },
			{ "vehicles", vehicles },
			{ "iap", new List<object>() },
			{ "freeiap", new List<object>() },
			{ "rated", false },
			{ "serial", 0L },
			{ "save", "" }
		};
	}

	/// <summary>
	/// The request must name this server's profile and, when it sends one, the session's token.
	/// </summary>
	string Check(Dictionary<string, object> data)
	{
		if (!_state.ContainsKey("id") || SSTools.GetDictInt("id", data) != Int("id"))
		{
			return "errNoProfile";
		}
		if (data.ContainsKey("token") && SSTools.GetDictString("token", data) != Str("token"))
		{
			return "errToken";
		}
		return null;
	}

	/// <summary>
	/// Keeps the save sent with a valid checksum, without its "LS" (this state), which would
	/// otherwise nest every kept save inside the next.
	/// </summary>
	bool KeepSave(Dictionary<string, object> data)
	{
		string save = SSTools.GetDictString("save", data);
		IDictionary d = save != null ? MiniJSONSS.Json.Deserialize(save) as IDictionary : null;
		if (d == null || SSTools.GetDictString("ss", data) != LocalPlayer.GetSaveSerial(save, Str("savekey"), _offset))
		{
			return false;
		}
		d.Remove("LS");
		_state["save"] = MiniJSONSS.Json.Serialize(d);
		return true;
	}

	/// <summary>
	/// Gives a purchase (or takes it back): a pack's funds, or the vehicles and items that carry its
	/// id.
	/// </summary>
	void Grant(string iapid, bool give)
	{
		int funds;
		if (PackFunds.TryGetValue(iapid, out funds))
		{
			AddFunds(give ? funds : -funds);
		}
		GameDataProperties gdp = Catalogue();
		if (gdp)
		{
			foreach (VehicleProperties v in gdp.Vehicles)
			{
				IList row = Row(v.ID);
				if (v.IAPId != iapid || give == (row != null))
				{
					continue;
				}
				if (give)
				{
					ListOf("vehicles").Add(NewRow(v.ID));
				}
				else
				{
					ListOf("vehicles").Remove(row);
				}
			}
		}
		foreach (var p in Parts(gdp))
		{
			if (p.IAPId != iapid)
			{
				continue;
			}
			if (give)
			{
				AddItem(p.ID);
			}
			else
			{
				ListOf("items").Remove((long)p.ID);
			}
		}
		ListOf("iap").Remove(iapid);
		if (give)
		{
			ListOf("iap").Add(iapid);
		}
	}

	string AddFires(IList row, int fires, Dictionary<string, object> reply)
	{
		row[1] = (long)(System.Convert.ToInt32(row[1]) + fires);
		_state["jobs"] = (long)(Int("jobs") + fires);
		reply["fires"] = row[1];
		reply["total_fires"] = _state["jobs"];
		Answer(reply, "funds");
		return null;
	}

	void AddFunds(int amount)
	{
		_state["funds"] = (long)(Int("funds") + amount);
	}

	void AddItem(int id)
	{
		if (!ListOf("items").Contains((long)id))
		{
			ListOf("items").Add((long)id);
		}
	}

	/// <summary>
	/// The owned vehicle's [id, fires, mileage], or null.
	/// </summary>
	IList Row(int vehicleId)
	{
		foreach (IList row in ListOf("vehicles"))
		{
			if (System.Convert.ToInt32(row[0]) == vehicleId)
			{
				return row;
			}
		}
		return null;
	}

	int Fires(int vehicleId)
	{
		IList row = Row(vehicleId);
		return row != null ? System.Convert.ToInt32(row[1]) : 0;
	}

	void Answer(Dictionary<string, object> reply, params string[] keys)
	{
		foreach (string key in keys)
		{
			reply[key] = _state[key];
		}
	}

	int Int(string key)
	{
		return SSTools.GetDictInt(key, _state);
	}

	string Str(string key)
	{
		return SSTools.GetDictString(key, _state);
	}

	IList ListOf(string key)
	{
		return _state.ContainsKey(key) ? _state[key] as IList : new List<object>();
	}

	static List<object> NewRow(int vehicleId)
	{
		return new List<object> { (long)vehicleId, 0L, 0L };
	}

	static GameDataProperties Catalogue()
	{
		return Object.FindObjectOfType<GameDataProperties>();
	}

	static string NewKey()
	{
		return SSTools.GetHexString(RandomNumberGenerator.GetBytes(8));
	}
}
