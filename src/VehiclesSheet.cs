/*
 * Garage menu sheet that lists every vehicle in a centring grid, spawns the centred vehicle in the
 * garage, and buys or sells it through server requests. OnFadeInStarted rebuilds the grid items
 * and sets _init, and on the next Update the grid is laid out and centred on the current vehicle.
 * When centring finishes, OnCenterFinished recolours the labels, spawns the vehicle, refreshes the
 * buy and sell controls and sets _current. Callbacks from the server apply the returned funds and
 * ownership and save the local data.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;

using CodeStage.AntiCheat.ObscuredTypes;

public class VehiclesSheet : SSMenuSheet 
{
	public GameObject VehicleMenuItemPrefab;
	public UIGrid Grid;
	public UICenterOnChild CoC;
	public UILabel ItemPrice;
	public UIButton BuySellBtn;
	public Color CenteredColor;
	public Color DefaultColor;

	public GarageSheet Garage;

	bool _init;
	/// <summary>
	/// The grid item of the current vehicle, which the next Update centres on.
	/// </summary>
	Transform _initialCenterOn;

	/// <summary>
	/// The vehicle centred in the grid; it is cleared by the back button so the next opening starts
	/// again from the local player's VehicleID.
	/// </summary>
	VehicleProperties _current;

	protected override void Awake()
	{
		base.Awake();

		CoC.onFinished += OnCenterFinished;
	}

	protected override void Update()
	{
		base.Update();
			// Anchors, grid layout and centring run on the first Update after the items are added
			// in OnFadeInStarted.
			if (_init)
			{
				_init = false;
				UIPanel panel = NGUITools.FindInParents<UIPanel>(Grid.gameObject);
				panel.UpdateAnchors();
				Grid.Reposition();
				CoC.CenterOn(_initialCenterOn);
			}
	}

	public void OnChangeVehicle()
	{

	}

	public override void OnFadeInStarted () {
		base.OnFadeInStarted ();

		if(_current == null)
			_current = _data.GetVehicle(_local.VehicleID);

		List<Transform> children = Grid.GetChildList();
		foreach (Transform ch in children)
		{
			// DestroyImmediate removes the old items at once; plain Destroy waits until the end of
			// the frame, so the old items would still be children when the grid is laid out.
			DestroyImmediate (ch.gameObject);
		}

		foreach (VehicleProperties vp in _data.Vehicles)
		{
			GameObject go = NGUITools.AddChild(Grid.gameObject, VehicleMenuItemPrefab);
			UILabel lbl = go.GetComponentInChildren<UILabel>();
			lbl.text = vp.Name;
			Tag tag = go.GetComponent<Tag>();
			tag.ObjectValue = vp;
			
			if(_current.ID == vp.ID)
			{
				_initialCenterOn = go.transform;
			}
		}
		
		_init = true;
	}

	public override void DeactivateSheet()
	{
		base.DeactivateSheet();
		
		if (_data)
			_local.Save(_data);
	}

	void OnCenterFinished()
	{
		GameObject center = CoC.centeredObject;
		
		if (center == null)
			return;
		
		Tag tag = center.GetComponent<Tag>();
		
		if (tag == null)
			return;

		// All labels are reset to the default colour before the centred one is highlighted.
		for(int i = 0; i < Grid.transform.childCount; i ++)
		{
			Transform t = Grid.transform.GetChild(i);
			t.GetComponentInChildren<UILabel>().color = DefaultColor;
		}
		UILabel lbl = center.GetComponentInChildren<UILabel>();
		lbl.color = CenteredColor;
		
		VehicleProperties vp = tag.ObjectValue as VehicleProperties;

		// The centred vehicle is spawned every time the grid settles on an item.
		Garage.SpawnVehicle(vp.ID);
		
		UpdateBuySellInfo(vp);

		_current = vp;
	}


	void UpdateBuySellInfo(VehicleProperties vp)
	{
		// A vehicle is locked when the player lacks the required fires or funds, or when its price
		// is negative. With a price of 500 and funds of 300 it is locked, and the panel shows $200
		// needed.
		bool locked = vp.UnlockValue > _local.Fires || vp.Price > _local.Funds || vp.Price < 0;
		UILabel label = BuySellBtn.GetComponentInChildren<UILabel>();
		if (vp.Owned)
		{
			// Centring on an owned vehicle makes it the player's selected vehicle.
			_local.VehicleID = vp.ID;
			label.text = LocalizationManager.instance.localizationMap["Owned"];
			ItemPrice.text = String.Empty;
			label.color = DefaultColor;
		}
		else
		{
			label.text = LocalizationManager.instance.localizationMap["Buy"];
			label.color = Color.green;
			if (vp.Price > 0)
			{
				ItemPrice.text = "$"+vp.Price.ToString();
			}
			else
			{
				ItemPrice.text = String.Empty;
			}

			WidgetHelper helper = Locked.GetComponent<WidgetHelper>();
			if (vp.UnlockValue > _local.Fires)
			{
				(helper.Widgets[0] as UILabel).text = ((vp.UnlockValue - _local.Fires).ToString() + " 火力, $" + vp.Price);
			}
			else if (vp.Price > _local.Funds)
			{
				(helper.Widgets[0] as UILabel).text = LocalizationManager.instance.localizationMap[" needed"] + "$"+(vp.Price - _local.Funds).ToString();
			}
			else if (vp.Price < 0)
			{
				// A vehicle with a negative price shows its IAP product's description when it has
				// an IAPId.
				if(!String.IsNullOrEmpty(vp.IAPId))
				{
					Product p = IAPManager.Instance.GetProduct(vp.IAPId);
					(helper.Widgets[0] as UILabel).text = p.metadata.localizedDescription;
				}
				else
				{
					(helper.Widgets[0] as UILabel).text = string.Empty;
				}
			}
			else {
				(helper.Widgets[0] as UILabel).text = string.Empty;
			}
		}
		
		// The IAP button appears only for unowned vehicles with an IAPId, and the Locked panel
		// only for unowned vehicles that are locked.
		BuyIAP.SetActive(!String.IsNullOrEmpty(vp.IAPId) && !vp.Owned);
		Locked.SetActive(locked && !vp.Owned);
		
		BuySellBtn.isEnabled = !vp.Owned && !locked; 
		BuySellBtn.UpdateColor(true);

	}

	public void OnBuySellButton()
	{
		if (_current.Owned)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("itemid", _current.ID);
			dict.Add("id", _local.ActiveProfile.ID);
			_api.SendRequest("/sellvehicle/", dict, SellVehicleCallback, null);
		}
		else
		{
			// The button is disabled to block repeat requests; the callback turns it back on
			// through UpdateBuySellInfo on failure, and on success when the bought vehicle is
			// still centred.
			BuySellBtn.isEnabled = false;
			
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("itemid", _current.ID);
			dict.Add("id", _local.ActiveProfile.ID);
			_api.SendRequest("/buyvehicle/", dict, BuyVehicleCallback, null);
		}
	}
	
	void BuyVehicleCallback(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			// Funds are taken from the server's reply, not calculated here.
			_local.Funds = SSTools.GetDictInt("funds",r.Dict);
			int itemid = SSTools.GetDictInt("itemid", r.Dict);
			VehicleProperties item = _data.GetVehicle(itemid);
			item.Owned = true;
			// A newly bought vehicle starts with fuel equal to its base Tank, not its upgraded
			// capacity.
			item.Fuel = item.Tank;

			// The player may have scrolled to another vehicle while the request was pending; the
			// bought vehicle is selected and saved only if it is still centred.
			if (_current == item)
			{
				_local.VehicleID = _current.ID;
				_local.Save(_data);
				UpdateBuySellInfo(_current);
			}
			_manager.Notification.Add(LocalizationManager.instance.localizationMap["You bought '"] + item.Name +"'",true);
			UpdateFunds();
		}
		else if (r.Error == "errNoFunds")
		{
			_manager.Notification.Add("Not enough funds!",false);
			UpdateBuySellInfo(_current);
		}
		else
		{
			_manager.Notification.Add("Transaction failed, please try again later!",false);
			UpdateBuySellInfo(_current);
		}
	}
	
	void SellVehicleCallback(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			_local.Funds = SSTools.GetDictInt("funds",r.Dict);
			int itemid = SSTools.GetDictInt("itemid", r.Dict);
			VehicleProperties item = _data.GetVehicle(itemid);
			item.Owned = false;

			if (_current == item)
			{
				//select another vehicle that we own - there should always be one owned
				_local.VehicleID = -1;
				foreach (VehicleProperties vp in _data.Vehicles)
				{
					if (vp.Owned)
					{
						_local.VehicleID = vp.ID;
						break;
					}
				}
				UpdateBuySellInfo(_current);
			}
			// Saved whether or not the sold vehicle was the centred one.
			_local.Save(_data);
			_manager.Notification.Add("You sell your '" + item.Name + "'",true);
			UpdateFunds();
		}
		else if (r.Error == "errNoItem")
		{
			_manager.Notification.Add("You don't own this vehicle!",false);
		}
		else
		{
			_manager.Notification.Add("Transaction failed, please try again later!",false);
		}
	}
	
	public void OnBuyIAP()
	{
		DoBuyIAP(_current.IAPId);
	}

	public override void OnBuyIAPCompleted(APIResponse r)
	{
		base.OnBuyIAPCompleted(r);
		if (r.IsResponseSuccess())
		{
			UpdateBuySellInfo(_current);
		}
		
	}

	public override void OnPrevButton()
	{
		// Clearing the vehicle makes the next OnFadeInStarted reload it from _local.VehicleID.
		_current = null;
		base.OnPrevButton();
	}

	protected override string GetActiveIAPItem()
	{
		// Gives the base class the centred vehicle's IAP id when it has one.
		if (_current != null && !String.IsNullOrEmpty(_current.IAPId))
		{
			return _current.IAPId;
		}
		
		return base.GetActiveIAPItem();
	}
}
