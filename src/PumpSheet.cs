/*
 * Menu sheet for the current vehicle's pump upgrades. On activation, each button is tagged with
 * the vehicle's pump at the same index. Selecting a button shows that pump's price and lock state
 * and previews it. Buying sends a /buyitem/ request, and the callback updates funds, ownership and
 * achievements, then saves and refreshes the buttons. The sheet saves again when it is
 * deactivated.
 */
using UnityEngine;
using System.Collections.Generic;

public class PumpSheet : SSMenuSheet
{
	public GameObject[] PumpMods;
	public UILabel ItemPrice;
	public UIButton BuySellBtn;
	public Color OwnedColor;
	public Color DefaultColor;
	public LCDPump Pump;
	public GarageSheet Garage;
	
	private PumpProperties _current;
	private VehicleProperties _vehicle;

	public override void ActivateSheet()
	{
		base.ActivateSheet();
		
		_vehicle = _data.GetVehicle( _local.VehicleID );

		// Buttons and Pumps are paired by index, so the vehicle needs at least as many pumps as
		// there are buttons.
		for (int i = 0; i < PumpMods.Length; ++i) {
			var go = PumpMods[ i ];
			var t = go.GetComponent<Tag>();
			var p = _vehicle.Pumps[ i ];
			t.ObjectValue = p;
			UpdateButtonSprite( go, p );
		}
		
		PumpMods[0].GetComponent<UIToggle>().value = true;
	}
	
	private void UpdateButtonSprite(GameObject go, PumpProperties p) {
		var wh = go.GetComponent<WidgetHelper>();
		var sprite = wh.Widgets[0] as UISprite;
		
		// An owned pump shows its sprite in OwnedColor. An unowned pump whose prerequisite is not
		// owned shows a padlock. Every other pump shows its sprite in white.
		if (p.Owned) {
			sprite.spriteName = p.SpriteName;
			sprite.color = OwnedColor;
		}
		else if (p.DependsOn != null) 
		{
			if (p.DependsOn.Owned) {
				sprite.spriteName = p.SpriteName;
				sprite.color = Color.white;
			}
			else {
				sprite.spriteName = "Padlock";
				sprite.color = Color.white;
			}
		}
		else {
			sprite.spriteName = p.SpriteName;
			sprite.color = Color.white;
		}
	}
	
	private void UpdateUpgradeButtons () {
		for (int i = 0; i < PumpMods.Length; ++i) {
			var go = PumpMods[ i ];
			var t = go.GetComponent<Tag>();
			
			UpdateButtonSprite( go, t.ObjectValue as PumpProperties );
		}		
	}

	public void OnPumpModSelected() {
		var toggle = UIToggle.current;
		// The handler also runs for the toggle being switched off, and only the one switched on
		// acts.
		if (toggle.value) {
			var t = toggle.GetComponent<Tag>();
			_current = t.ObjectValue as PumpProperties;
			UpdateBuySellInfo( _current );
			Pump.SetPump( _current );
		}
	}
	
	public override void DeactivateSheet()
	{
		base.DeactivateSheet();
		if (_data) {
			_local.Save( _data );
		}
	}
	
	private void UpdateBuySellInfo (PumpProperties p) {
		// A pump is locked when its unlock value exceeds Fires, when its price exceeds funds, or
		// when its price is negative. With price 500 and funds 300, it is locked and the label
		// asks for $200.
		var locked = p.UnlockValue > _vehicle.Fires || p.Price > _local.Funds || p.Price < 0;
		var lbl = BuySellBtn.GetComponentInChildren<UILabel>();
		if (p.Owned) {
			// Showing an owned pump also makes it the vehicle's active pump.
			_vehicle.ActivePump = p.ID;
			lbl.text = LocalizationManager.instance.localizationMap[ "Owned" ];
			lbl.color = DefaultColor;
			ItemPrice.text = string.Empty;
		}
		else {
			lbl.text = LocalizationManager.instance.localizationMap[ "Buy" ];
			lbl.color = Color.green;
			if (p.Price > 0) {
				ItemPrice.text = "$" + p.Price.ToString();
			}
			else {
				ItemPrice.text = string.Empty;
			}
			var wh = Locked.GetComponent<WidgetHelper>();
			if (p.UnlockValue > _vehicle.Fires) {
				(wh.Widgets[ 0 ] as UILabel).text = (p.UnlockValue - _vehicle.Fires).ToString() + " 火力, $" + p.Price;
			}
			else if (p.Price > _local.Funds) {
				(wh.Widgets[ 0 ] as UILabel).text = LocalizationManager.instance.localizationMap[ " needed" ] + "$" + (p.Price - _local.Funds).ToString();
			}
			else if (p.Price < 0) {
				// A negative price with an IAPId shows the store product's description.
				if (!string.IsNullOrEmpty(p.IAPId)) {
					var prod = IAPManager.Instance.GetProduct( p.IAPId );
					(wh.Widgets[ 0 ] as UILabel).text = prod.metadata.localizedDescription;
				}
				else {
					(wh.Widgets[ 0 ] as UILabel).text = string.Empty;
				}
			}
			else {
				(wh.Widgets[ 0 ] as UILabel).text = string.Empty;
			}
		}
		
		BuyIAP.SetActive( !string.IsNullOrEmpty( p.IAPId ) && !p.Owned );
		Locked.SetActive( locked && !p.Owned );
		
		// Buy is enabled only for an unowned pump that is not locked.
		BuySellBtn.isEnabled = !p.Owned && !locked;
		BuySellBtn.UpdateColor( true );
		
		Pump.SetPump( p );
	}
	
	public void OnBuyIAP () {
		DoBuyIAP( _current.IAPId );
	}
	
	public override void OnBuyIAPCompleted (APIResponse r) {
		base.OnBuyIAPCompleted( r );
		UpdateBuySellInfo( _current );
	}
	
	public void OnBuySellButton () {
		// The button stays disabled until the callback calls UpdateBuySellInfo again.
		BuySellBtn.isEnabled = false;
		
		var dict = new Dictionary<string, object>();
		dict.Add( "itemid", _current.ID );
		dict.Add( "id", _local.ActiveProfile.ID );
		
		_api.SendRequest( "/buyitem/", dict, BuyItemCallback, null );
	}
	
	private void BuyItemCallback (APIResponse r) {
		if (r.IsResponseSuccess()) {
			// The funds the server reports replace the local value.
			_local.Funds = SSTools.GetDictInt( "funds", r.Dict );
			var id = SSTools.GetDictInt( "itemid", r.Dict );
			var p = _vehicle.GetPump( id );
			// The pump comes from the response's itemid, because _current may have changed while
			// the request was pending.
			p.Owned = true;
			
			// Pumps 0, 1 and 2 each unlock their own achievement.
			if (p == _vehicle.Pumps[ 0 ]) {
				AchievementManager.Instance.SetProgress( "hoses", true );
			}
			
			if (p == _vehicle.Pumps[ 1 ]) {
				AchievementManager.Instance.SetProgress( "turbine", true );
			}
			
			if (p == _vehicle.Pumps[ 2 ]) {
				AchievementManager.Instance.SetProgress( "pressure", true );
			}
			
			// Saving and the info refresh happen only if the bought pump is still the one
			// selected.
			if (_current == p) {
				_local.Save( _data );
				UpdateBuySellInfo( _current );
			}
			
			_manager.Notification.Add( LocalizationManager.instance.localizationMap[ "You bought '" ] + p.Name + "'", true );
			UpdateFunds();
			UpdateUpgradeButtons();
		}
		else if (r.Error == "errNoFunds") {
			_manager.Notification.Add( "Not enough funds!", false );
			UpdateBuySellInfo( _current );
		}
		else {
			_manager.Notification.Add( "Transaction failed, please try again later!", false );
			UpdateBuySellInfo( _current );
		}
	}
	
	private void SellItemCallback (APIResponse r) {
		if (r.IsResponseSuccess()) {
			_local.Funds = SSTools.GetDictInt( "funds", r.Dict );
			var id = SSTools.GetDictInt( "itemid", r.Dict );
			var p = _vehicle.GetPump( id );
			p.Owned = false;
			if (_current == p) {
				// Selling the selected pump resets the active pump to 0.
				_vehicle.ActivePump = 0;
				UpdateBuySellInfo( _current );
			}
			_local.Save( _data );
			_manager.Notification.Add( "You sell your '" + p.Name + "'", true );
			UpdateFunds();
		}
		else if (r.Error == "errNoItem") {
			_manager.Notification.Add( "You don't own this vehicle!", false );
		}
		else {
			_manager.Notification.Add( "Transaction failed, please try again later!", false );
		}		
	}
	
	protected override string GetActiveIAPItem()
	{
		// The selected pump's IAPId takes precedence over the base sheet's item.
		if (_current != null && !string.IsNullOrEmpty( _current.IAPId )) {
			return _current.IAPId;
		}
		return base.GetActiveIAPItem();
	}
}
