/*
 * Runs the menu sheet where the player browses depot parts and buys them from the server.
 * ActivateSheet links each button's Tag to its part. Selecting a toggle sets _current and fills in
 * the price and lock info. The buy button sends a /buyitem/ request, and its callback marks the
 * part owned, saves, and refreshes the configurator, info and buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Purchasing;

public class DepotSheet : SSMenuSheet {

	public DepotConfigurator DepConf;
	public GameObject[] DepotMods;
	public UIButton BuySellBtn;
	public UILabel ItemPrice;
	public Color DefaultColor;
	public Color OwnedColor;
	
	// Furnace Diagram Sheet Links
	public LCDFurnace FurnaceInfo;
	public UIButton BurnerBtn;
	
	private DepotProperties _current;
	
	public override void ActivateSheet ()
	{
		base.ActivateSheet ();
		
		// Pimp Buttons
		foreach(GameObject button in DepotMods)
		{
			Tag tag = button.GetComponent<Tag>();
			// The tag's IntValue is the part ID. The part is cached in ObjectValue, where later
			// selection and refresh code reads it.
			DepotProperties prop = _data.GetDepotMod(tag.IntValue);
			tag.ObjectValue = prop;
			UpdateButtonSprite(button, prop);
		}
		
		// Enable Basic Depot by default
		DepotMods[0].GetComponent<UIToggle>().value = true;
		DepConf.SetSoundVolume(_local.SoundFxVolume);
	}
	
	private void UpdateButtonSprite(GameObject go, DepotProperties p)
	{
		WidgetHelper h = go.GetComponent<WidgetHelper>();
		UISprite s = h.Widgets[0] as UISprite;
		// Owned parts show their sprite tinted OwnedColor. An unowned part whose required part is
		// also unowned shows the padlock. Every other case shows its sprite in white.
		if(p.Owned)
		{
			s.spriteName = p.SpriteName;
			s.color = OwnedColor;
		}
		else if(p.DependsOn != null)
		{
			if(p.DependsOn.Owned)
			{
				s.spriteName = p.SpriteName;
				s.color = Color.white;	
			}
			else
			{
				s.spriteName = "Padlock";	// Padlock icon (depends on)
				s.color = Color.white;
			}
		}
		else
		{
			s.spriteName = p.SpriteName;
			s.color = Color.white;
		}
	}
	
	private void UpdateUpgradeButtons()
	{
		foreach(GameObject button in DepotMods)
		{
			Tag tag = button.GetComponent<Tag>();
			UpdateButtonSprite(button, tag.ObjectValue as DepotProperties);
		}
	}
	
	public void OnDepotModSelected()
	{
		UIToggle toggle = UIToggle.current;
		// UIToggle fires when switching off as well as on, so only the toggle that has just
		// switched on updates the selection.
		if(toggle.value)
		{
			Tag tag = toggle.GetComponent<Tag>();
			_current = tag.ObjectValue as DepotProperties;
			UpdateBuySellInfo(_current);
			
			// Load into depot info as well
			FurnaceInfo.SetDepotMod(_current);
		}
	}
	
	private void UpdateBuySellInfo(DepotProperties p)
	{
		bool requiredPartMissing = (p.DependsOn != null) && (!p.DependsOn.Owned);
		// A part is locked if fires are below UnlockValue, funds are below Price, Price is
		// negative (an IAP item), or its required part is not owned.
		bool locked = (p.UnlockValue > _local.Fires) || (p.Price > _local.Funds) || (p.Price < 0) || requiredPartMissing;
		
		UILabel label = BuySellBtn.GetComponentInChildren<UILabel>();
		if(p.Owned)
		{	
			label.text = LocalizationManager.instance.localizationMap["Owned"];
			label.color = DefaultColor;
			ItemPrice.text = string.Empty; // Free / Already Owned
		}
		else
		{
			label.text = LocalizationManager.instance.localizationMap["Buy"];
			label.color = Color.green;
			
			// Sort out price
			if(p.Price > 0)
				ItemPrice.text = "$"+p.Price.ToString();
			else
				ItemPrice.text = string.Empty;	// Free / Locked
			
			// Sort out Locked Info
			WidgetHelper helper = Locked.GetComponent<WidgetHelper>();
			// Only the first matching reason is shown, checked in this order: fires, funds, IAP.
			// With UnlockValue 10 and 4 fires, the label shows 6.
			if(p.UnlockValue > _local.Fires)
			{
				(helper.Widgets[0] as UILabel).text = (p.UnlockValue - _local.Fires).ToString() + " 火力, $"+p.Price;
			}
			else if(p.Price > _local.Funds)
			{
				(helper.Widgets[0] as UILabel).text = LocalizationManager.instance.localizationMap[" needed"] + "$" + (p.Price - _local.Funds).ToString();
			}
			else if(p.Price < 0) // IAP
			{
				if (!string.IsNullOrEmpty(p.IAPId)){
					Product item = IAPManager.Instance.GetProduct(p.IAPId);
					(helper.Widgets[0] as UILabel).text = item.metadata.localizedDescription;
				}
				else 
				{
					(helper.Widgets[0] as UILabel).text = string.Empty;
				}
			}
			else
				(helper.Widgets[0] as UILabel).text = string.Empty;
		}
		
		// The IAP button appears only for unowned parts that have an IAP id. The buy button is
		// enabled only for parts that are neither owned nor locked.
		BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);
		Locked.SetActive(locked && !p.Owned);
		BuySellBtn.isEnabled = !p.Owned && !locked;
		BuySellBtn.UpdateColor(true);
	}
	
	public void OnBuySellButton()
	{
		// The button is disabled to block repeat requests. The callback recomputes its state
		// through UpdateBuySellInfo.
		BuySellBtn.isEnabled = false;	// lockdown till response!
		
		Dictionary<string, object> par = new Dictionary<string, object>();
		// The request carries the selected part's ID and the active profile's ID.
		par.Add("itemid", _current.ID);
		par.Add("id", _local.ActiveProfile.ID);
		_api.SendRequest("/buyitem/", par, BuyItemCallback, null);
	}
	
	private void BuyItemCallback(APIResponse r)
	{
		if(r.IsResponseSuccess())
		{
			// The funds returned by the server replace the local value.
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			int id = SSTools.GetDictInt("itemid", r.Dict);
			
			// The itemid from the response, not _current, decides which part becomes owned.
			DepotProperties p = _data.GetDepotMod(id);
			if(p)
			{
				p.Owned = true;
			}
			
			// Shown, saved and refreshed even when another part is selected by now.
			if(p)
			{
				// Reapplies visibility for every depot part so the newly owned part appears.
				DepConf.SetProperties(_data.DepotMods);
				_local.Save(_data);		// save for faster access!
				UpdateBuySellInfo(_current);
				UpdateUpgradeButtons();
			}
			
			// Always inform user of purchase
			_manager.Notification.Add(LocalizationManager.instance.localizationMap["You bought '"] + p.Name + "'", true);
			
			UpdateFunds();
		}
		else if(r.Error == "errNoFunds")
		{
			_manager.Notification.Add("Not enough funds!", false);
			UpdateBuySellInfo(_current);
		}
		else
		{
			_manager.Notification.Add("Transaction failed, please try again later!", false);
			UpdateBuySellInfo(_current);
		}
	}
	
	private void SellItemCallback(APIResponse r)
	{
	}
}
