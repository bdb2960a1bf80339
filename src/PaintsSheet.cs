/*
 * Runs the paint shop sheet, which shows the current vehicle's paints in a grid that centres on
 * the selected item. OnFadeInStarted rebuilds the items in sorted order, and the next Update lays
 * them out and centres the current paint. Each time centring finishes, OnCenterFinished highlights
 * that item, previews the paint through the input manager and refreshes the buy button. The custom
 * paint is edited with RGB sliders, and a changed colour can be bought even when that paint is
 * already owned. A purchase goes to the server, and BuyItemCallback applies the funds and
 * ownership it returns.
 */
using UnityEngine;
using System.Collections.Generic;

public class PaintsSheet : SSMenuSheet{
	public GameObject MenuItemPrefab;
	public GameObject CustomPaintUI;
	public UISlider RedSlider;
	public UISlider GreenSlider;
	public UISlider BlueSlider;
	public UIGrid Grid;
	public UICenterOnChild CoC;
	public UILabel ItemPrice;
	public UIButton BuySellBtn;
	public Color CenteredColor;
	public Color DefaultColor;
	public GarageSheet Garage;

	/// <summary>
	/// Grid item for the current paint, centred once the grid has been laid out.
	/// </summary>
	Transform _initialCenterOn;
	PaintProperties _current;
	VehicleProperties _vehicle;
	VehicleInputManager _vim;
	/// <summary>
	/// Colour last saved on the vehicle. _customNewColor is the colour being edited; while the two
	/// differ, the custom paint is offered for purchase.
	/// </summary>
	Color _customPrevColor;
	Color _customNewColor;
	bool _init;

	public VehicleInputManager VIM{
		set{
			// Assigning a different input manager drops the remembered paint, so the next fade-in
			// starts from the vehicle's own paint.
			if(_vim!=value){
				_current = null;
			}
			_vim = value;
		}
	}

	protected override void Awake(){
		base.Awake ();
		CoC.onFinished += OnCenterFinished;
	}

	protected override void Update(){
		base.Update ();
		// Runs once, on the first Update after OnFadeInStarted sets _init, so anchors, layout and
		// centring act on the rebuilt items.
		if (_init) {
			_init = false;
			UIPanel panel = NGUITools.FindInParents<UIPanel> (Grid.gameObject);
			panel.UpdateAnchors ();

			// Need GridRepositioning to happen BEFORE the CenterOn is called, apparently.
			Grid.Reposition (); 
			CoC.CenterOn (_initialCenterOn);
		}
	}

	public override void OnFadeInStarted(){
		base.OnFadeInStarted ();

		// Immediate destruction leaves only the new items under Grid, which OnCenterFinished later
		// loops over.
		List<Transform> l = Grid.GetChildList ();
		foreach (Transform t in l) {
			DestroyImmediate (t.gameObject);
		}

		if (_current == null) {
			// Needs _vehicle, so ActivateSheet must have run first.
			_current = (_vehicle.GetPaint ());
		}

		List<PaintProperties> recs = new List<PaintProperties> (_vehicle.Paints);

		// Custom paint sorts first, then by UnlockValue, then by Price ascending, with equal
		// prices ordered by Name. For example, Blue $200, Red $100 and Green $100 sort as Green,
		// Red, Blue.
		recs.Sort(delegate(PaintProperties x, PaintProperties y)
		{
			if (x == y) {
				return 0;
			}
			if (x == _vehicle.CustomPaint) {
				return -1;
			}
			if (y == _vehicle.CustomPaint) {
				return 1;
			}

			if (x.UnlockValue != y.UnlockValue) {
				return x.UnlockValue - y.UnlockValue;
			} else if (x.Price == y.Price) {
				return x.Name.CompareTo (y.Name);
			} else {
				return x.Price - y.Price;
			}
		});

		foreach (PaintProperties rec in recs) {
			GameObject go = NGUITools.AddChild (Grid.gameObject, MenuItemPrefab);
			UILabel lbl = go.GetComponentInChildren<UILabel> ();
			lbl.text = rec.Name;
			go.GetComponent<Tag> ().ObjectValue = rec;

			// Items are matched by ID. If nothing matches, _initialCenterOn keeps whatever it held
			// before.
			if (_current.ID == rec.ID) {
				_initialCenterOn = go.transform;
			}

		}

		_init = true;
	}

	public override void ActivateSheet(){
		base.ActivateSheet ();
		// Reloads the vehicle each time the sheet opens and resets the edited custom colour to the
		// saved one. The sliders stay hidden until the custom paint is centred.
		_vehicle = _data.GetVehicle (_local.VehicleID);
		_customPrevColor = _vehicle.CustomColor;
		_customNewColor = _customPrevColor;
		CustomPaintUI.SetActive (false);
	}

	public override void DeactivateSheet(){
		base.DeactivateSheet ();
		if (_data) {
			_local.Save (_data);
		}
	}

	/// <summary>
	/// UICenterOnChild calls this after each centring. Items without a Tag are ignored.
	/// </summary>
	void OnCenterFinished()
	{
		GameObject centeredObject = CoC.centeredObject;
		if (centeredObject == null) return;
		Tag t = centeredObject.GetComponent<Tag> ();
		if (t == null) {
			return;
		}

		// Every label is reset to DefaultColor first, so only the centred one is highlighted.
		for (int nIndex = 0; nIndex < Grid.transform.childCount; nIndex++) {
			Transform tr = Grid.transform.GetChild (nIndex);
			tr.GetComponentInChildren<UILabel> ().color = DefaultColor;
		}

		UILabel centeredLabel = centeredObject.GetComponentInChildren<UILabel> ();
		centeredLabel.color = CenteredColor;


		PaintProperties rec = t.ObjectValue as PaintProperties;
		UpdateBuySellInfo (rec);
		_current = rec;

		// For the custom paint, the material shows the edited colour and the sliders move to match
		// it.
		if (rec == _vehicle.CustomPaint) {
			rec.Mat.color = _customNewColor;
			RedSlider.value = _customNewColor.r;
			GreenSlider.value = _customNewColor.g;
			BlueSlider.value = _customNewColor.b;
		}
		CustomPaintUI.SetActive (rec == _vehicle.CustomPaint);
	}

	void UpdateBuySellInfo(PaintProperties p){

		// A paint is locked by too few Fires, too little money, or a negative price. For example,
		// Price 500 with 300 funds is locked, and the hint shows $200 needed.
		bool locked = (p.UnlockValue > _vehicle.Fires 
		               || p.Price > _local.Funds
		               || p.Price < 0);

		UILabel btnLabel = BuySellBtn.GetComponentInChildren<UILabel>();
		// Shows "Owned" and makes the paint active only when it is owned and is not a custom paint
		// with an edited colour. An owned custom paint with a new colour falls to the "Buy"
		// branch.
		if(p.Owned && (p != _vehicle.CustomPaint || 
				(p == _vehicle.CustomPaint && _customPrevColor == _customNewColor))){
			btnLabel.text = LocalizationManager.instance.localizationMap["Owned"];
			btnLabel.color = DefaultColor;
			ItemPrice.text = string.Empty;
			_vehicle.ActivePaint = p.ID;
		}else{
			btnLabel.text = LocalizationManager.instance.localizationMap["Buy"];
			btnLabel.color = Color.green;
			if(p.Price > 0){
				ItemPrice.text = "$" + p.Price.ToString();
			}else{
				ItemPrice.text = string.Empty;
			}

			// The first widget of the Locked helper holds the reason text. It is chosen in the
			// same order as the lock test: Fires first, then funds, then the in-app product's
			// description.
			WidgetHelper h = Locked.GetComponent<WidgetHelper>();
			if (p.UnlockValue > _vehicle.Fires) {
				((h.Widgets [0]) as UILabel).text = (p.UnlockValue - _vehicle.Fires).ToString() + " 火力, $" + p.Price;
			}else if(p.Price > _local.Funds){
				((h.Widgets [0]) as UILabel).text = LocalizationManager.instance.localizationMap[" needed"] + "$" + (p.Price - _local.Funds).ToString();
			}else if(p.Price < 0){
				if(!string.IsNullOrEmpty(p.IAPId)){
					UnityEngine.Purchasing.Product product = IAPManager.Instance.GetProduct(p.IAPId);
					((h.Widgets [0]) as UILabel).text = product.metadata.localizedDescription;
				}else{
					((h.Widgets [0]) as UILabel).text = string.Empty;
				}
			}else{
				((h.Widgets [0]) as UILabel).text = string.Empty;
			}
		}

		// The IAP button appears only for unowned paints that have a product ID, and the Locked
		// panel only for unowned locked paints.
		BuyIAP.SetActive (!string.IsNullOrEmpty(p.IAPId) && !p.Owned);
		Locked.SetActive (locked && !p.Owned);
		// The button is enabled for an unowned, unlocked paint, or for the custom paint with an
		// edited colour.
		BuySellBtn.isEnabled = (!p.Owned && !locked) ||
			(p == _vehicle.CustomPaint && _customPrevColor != _customNewColor);
		BuySellBtn.UpdateColor (true);
		// Previews the paint on the vehicle, so VIM must be assigned before any item is centred.
		_vim.SetPaint (p);
	}

	public void OnBuySellButton(){
		// The button stays disabled until the callback runs UpdateBuySellInfo again, which blocks
		// a second request while one is pending.
		BuySellBtn.isEnabled = false;

		Dictionary<string, object> values = new Dictionary<string, object> ();
		values.Add ("itemid", _current.ID);
		values.Add ("id", _local.ActiveProfile.ID);
		_api.SendRequest ("/buyitem/", values, BuyItemCallback, null);
	}

	/// <summary>
	/// On success, the server's funds and item ID are used, and the item is looked up by that ID
	/// rather than taken from _current. Buying the custom paint stores the edited colour and sets
	/// the previous colour equal to it, so the button returns to "Owned". The save happens only if
	/// the bought item is still centred.
	/// </summary>
	void BuyItemCallback(APIResponse r){
		if (r.IsResponseSuccess ()) {
			_local.Funds = SSTools.GetDictInt ("funds", r.Dict);
			int itemid = SSTools.GetDictInt("itemid", r.Dict);
			PaintProperties item = _vehicle.GetPaint(itemid);
			item.Owned = true;

			if(item == _vehicle.CustomPaint){
				_vehicle.CustomColor = _customNewColor;
				_customPrevColor = _customNewColor;
			}

			if (_current == item) {
				UpdateBuySellInfo (item);
				_vehicle.ActivePaint = _current.ID;
				_local.Save (_data);
			}
			_manager.Notification.Add (LocalizationManager.instance.localizationMap["You bought '"] + item.Name + "'", true);
			UpdateFunds ();
		} else if (r.Error == "errNoFunds") {
			_manager.Notification.Add ("Not enough funds!", false);
			UpdateBuySellInfo (_current);
		} else {
			_manager.Notification.Add ("Transaction failed, please try again later!", false);
			UpdateBuySellInfo (_current);
		}
	}

	void SellItemCallback(APIResponse r){
		if (r.IsResponseSuccess ()) {
			_local.Funds = SSTools.GetDictInt ("funds", r.Dict);
			int itemid = SSTools.GetDictInt("itemid", r.Dict);
			PaintProperties item = _vehicle.GetPaint(itemid);
			item.Owned = false;
			if (_current == item) {
				_vehicle.ActivePaint = 0;
			}
			_local.Save (_data);
			_manager.Notification.Add ("You sell your '" + item.Name + "'", true);
			Funds.text = "$" + _local.Funds.ToString ();
		} else if (r.Error == "errNoItem") {
			_manager.Notification.Add ("You don't own this vehicle!", false);

		} else {
			_manager.Notification.Add ("Transaction failed, please try again later!", false);
		}
	}

	/// <summary>
	/// Each slider handler acts only while the custom paint is centred and the sheet is visible. It
	/// writes one channel from UIProgressBar.current into the material and _customNewColor, then
	/// tints the slider's "Glow" child with that pure channel.
	/// </summary>
	public void OnCustomPaint_Red(){
		if (_current.ID != Globals.CustomPaintId) {
			return;
		}

		if (_sheetVisible) {
			Transform handle = SSTools.FindChildTransform ("Glow", UIProgressBar.current.transform, true);
			UISprite handlesprite = handle.GetComponent<UISprite> ();
			handlesprite.color = new Color(UIProgressBar.current.value, 0f, 0f);
			// Starting from the material colour keeps the other two channels as they were.
			Color col = _current.Mat.color;
			col.r = UIProgressBar.current.value;
			_current.Mat.color = col;
			_customNewColor = col;
		}
	}

	/// <summary>
	/// Same as the red handler, for the green channel.
	/// </summary>
	public void OnCustomPaint_Green(){
		if (_current.ID != Globals.CustomPaintId) {
			return;
		}

		if (_sheetVisible) {
			Transform handle = SSTools.FindChildTransform ("Glow", UIProgressBar.current.transform, true);
			UISprite handlesprite = handle.GetComponent<UISprite> ();
			handlesprite.color = new Color(0f, UIProgressBar.current.value, 0f);
			Color col = _current.Mat.color;
			col.g = UIProgressBar.current.value;
			_current.Mat.color = col;
			_customNewColor = col;
		}
	}

	/// <summary>
	/// Same as the red handler, for the blue channel.
	/// </summary>
	public void OnCustomPaint_Blue(){
		if (_current.ID != Globals.CustomPaintId) {
			return;
		}

		if (_sheetVisible) {
			Transform handle = SSTools.FindChildTransform ("Glow", UIProgressBar.current.transform, true);
			UISprite handlesprite = handle.GetComponent<UISprite> ();
			handlesprite.color = new Color(0f, 0f, UIProgressBar.current.value);
			Color col = _current.Mat.color;
			col.b = UIProgressBar.current.value;
			_current.Mat.color = col;
			_customNewColor = col;
		}
	}

	public void OnBuyIAP(){
		DoBuyIAP (_current.IAPId);
	}

	/// <summary>
	/// A successful in-app purchase changes ownership, so the buy state is recomputed.
	/// </summary>
	public override void OnBuyIAPCompleted(APIResponse r){
		base.OnBuyIAPCompleted (r);
		if (r.IsResponseSuccess ()) {
			UpdateBuySellInfo (_current);
		}
	}

	/// <summary>
	/// Returns the centred paint's product ID when it has one, otherwise the base choice.
	/// </summary>
	protected override string GetActiveIAPItem(){
		if (_current != null && !string.IsNullOrEmpty (_current.IAPId)) {
			return _current.IAPId;
		}
		return base.GetActiveIAPItem ();
	}
}
