/*
 * Lists the accessories of one type in a centring NGUI grid, shows price, lock and owned state for
 * the centred item, and buys items through the server API. The caller sets AccessoryType and
 * Accessories before activation. ActivateSheet loads the current vehicle, and OnFadeInStarted
 * rebuilds the grid. The next Update lays the grid out and centres the first item, which ends in
 * OnCenterFinished. Centring an item previews it on the vehicle and refreshes the buy button, and
 * DeactivateSheet saves and leaves only the fitted accessory visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class AccessorySheet : SSMenuSheet {
    
	public GameObject       MenuItemPrefab;
	public UIGrid	        Grid;
	public UICenterOnChild	CoC;
	public UILabel	        ItemPrice;
	public UIButton	        BuySellBtn;
	public Color	        CenteredColor;
	public Color	        DefaultColor;

    public GarageSheet  Garage;

    protected override void Awake()
    {
        base.Awake();

        // Registered once here, so every finished centring, whether from code or from a swipe,
        // refreshes the preview and the buy info.
        CoC.onFinished      += OnCenterFinished;
    }
    protected override void Update()
    {
        base.Update();

        // _init is raised by OnFadeInStarted, and the layout is deferred to Update. Panel anchors
        // are updated first so that Reposition and CenterOn work from the panel's current bounds,
        // then the flag is cleared so the layout runs once per rebuild.
        if (_init)
        {
            _init = false;

            UIPanel	panel   = NGUITools.FindInParents<UIPanel>(Grid.gameObject);
            panel.UpdateAnchors();

            Grid.Reposition();

            // When centring finishes, onFinished calls OnCenterFinished, which sets the preview
            // and the buy button for this item.
            CoC.CenterOn(_initialCenterOn);
        }
    }

    public override void OnFadeInStarted()
    {
        base.OnFadeInStarted();

        List<Transform>	children    = Grid.GetChildList();
        foreach (Transform t in children)
        {
            // DestroyImmediate takes the old items out at once, so the grid holds only the new
            // ones when the list is refilled and repositioned.
            DestroyImmediate(t.gameObject);
        }

        // A previewed item of another type is dropped, so the centre falls back to the accessory
        // the vehicle has fitted for this type.
        if (_current != null && _current.Type != _type)
        {
            _current = null;
        }
        int currentid   = _vehicle.GetAccessory(_type);
        // Example: the vehicle has ID 3 fitted and ID 5 was previewed earlier in this type, so
        // centerid is 5; with no preview it is 3.
        int centerid    = _current != null ? _current.ID : currentid;

        // Sorts by unlock value, then by price, both ascending, with ties on price ordered by
        // name. Example: (B, 200), (free, 0), (A, 200) gives free, A, B. The unlock test never
        // decides, because UnlockValue is always 0.
        _accessories.Sort((AccessoryProperties x, AccessoryProperties y)=> {
            if (x.UnlockValue != y.UnlockValue)
                return x.UnlockValue - y.UnlockValue;
            if (x.Price == y.Price)
                return x.Name.CompareTo(y.Name);
            return x.Price - y.Price;
        });

        foreach (AccessoryProperties p in _accessories)
        {
            GameObject item     = NGUITools.AddChild(Grid.gameObject, MenuItemPrefab);
            UILabel lbl		    = item.GetComponentInChildren<UILabel>();
            if (string.IsNullOrEmpty(p.Name))
            {
                // A nameless accessory takes its GameObject's name, and that name is written back
                // onto the properties for later notifications.
                p.Name          = p.gameObject.name;
            }
            lbl.text            = p.Name;
            Tag tag             = item.GetComponent<Tag>();

            tag.ObjectValue     = p;

            if (centerid == p.ID)
            {
                _initialCenterOn   = item.transform;
            }

            // When the centre is a preview other than the fitted item, the fitted one is hidden so
            // that only the preview shows on the vehicle.
            if (centerid != currentid && p.ID == currentid)
            {
                p.Show(false);
            }
        }

        _init       = true;
    }

    public override void ActivateSheet()
    {
        base.ActivateSheet();

        // OnFadeInStarted and UpdateBuySellInfo read _vehicle, so they rely on this lookup having
        // run.
        _vehicle    = _data.GetVehicle(_local.VehicleID);
    }


    public override void DeactivateSheet()
    {
        base.DeactivateSheet();

        // The Unity object truth test skips the save when the data object is missing or destroyed;
        // the vehicle test below works the same way.
        if (_data)
        {
            _local.Save(_data);
        }
        if (_vehicle)
        {
            // Undoes previews: only the fitted accessory stays visible. With 0 fitted, an item
            // shows only if its own ID is 0.
            int id  = _vehicle.GetAccessory(_type);
            foreach (AccessoryProperties p in _accessories)
            {
                p.Show(p.ID == id);
            }
        }
    }

    private void OnCenterFinished()
    {
        GameObject co           = CoC.centeredObject;
        if (co == null)
        {
            return;
        }
        Tag tag			        = co.GetComponent<Tag>();
        if (tag == null)
        {
            return;
        }

		// Every label is reset first, so only the centred item keeps CenteredColor.
		for (int i = 0; i < Grid.transform.childCount; ++i)
		{
			Transform c	    = Grid.transform.GetChild(i);
			c.GetComponentInChildren<UILabel>().color = DefaultColor;
		}
		UILabel lbl		    = co.GetComponentInChildren<UILabel>();
		lbl.color           = CenteredColor;

        AccessoryProperties p   = tag.ObjectValue as AccessoryProperties;

        UpdateBuySellInfo(p);

        // The old preview is hidden before the new one is shown; re-centring the same item hides
        // it and shows it again.
        if (_current)
        {
            _current.Show(false);
        }
        _current            = p;
        _current.Show(true);
    }

    private void UpdateBuySellInfo(AccessoryProperties p)
    {
        // An item is locked when its unlock value exceeds the vehicle's fires, when its price
        // exceeds the player's funds, or when its price is negative; the negative case is the one
        // given the in-app purchase description below.
        bool locked         = (p.UnlockValue > _vehicle.Fires) || (p.Price > _local.Funds) || p.Price < 0;

        UILabel txt         = BuySellBtn.GetComponentInChildren<UILabel>();
        if (p.Owned)
        {
            txt.text            = LocalizationManager.instance.localizationMap["Owned"];
            txt.color           = DefaultColor;
            ItemPrice.text      = string.Empty;
            // Centring an owned item fits it to the vehicle at once; it is saved on deactivation
            // or after a purchase.
            _vehicle.SetAccessory(_type, p.ID);
        }
        else
        {
            txt.text            = LocalizationManager.instance.localizationMap["Buy"];
            txt.color           = Color.green;
            // A price of 0 shows no price text.
            ItemPrice.text      = p.Price > 0 ? "$" + p.Price.ToString() : string.Empty;

            WidgetHelper lockTxt= Locked.GetComponent<WidgetHelper>();
            // The lock text reports the first failing test, in the same order as locked. Example:
            // unlock 5 with fires 2 and price 300 gives "3 火力, $300". Price 500 with funds 320
            // gives the "needed" text followed by "$180".
            if (p.UnlockValue > _vehicle.Fires)
            {
                (lockTxt.Widgets[0] as UILabel).text = (p.UnlockValue - _vehicle.Fires).ToString() + " 火力, $" + p.Price;
            }
            else if (p.Price > _local.Funds)
            {
                (lockTxt.Widgets[0] as UILabel).text = LocalizationManager.instance.localizationMap[" needed"] + "$" + (p.Price - _local.Funds).ToString();
            }
            else if (p.Price < 0)
            {
                if (!string.IsNullOrEmpty(p.IAPId))
                {
                    Product iap = IAPManager.Instance.GetProduct(p.IAPId);
                    (lockTxt.Widgets[0] as UILabel).text = iap.metadata.localizedDescription;
                }
                else
                {
                    (lockTxt.Widgets[0] as UILabel).text = string.Empty;
                }
            }
            else
            {
                (lockTxt.Widgets[0] as UILabel).text = string.Empty;
            }
        }

        // The in-app purchase button depends only on an IAPId and on ownership, not on the lock
        // state.
        BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);

        Locked.SetActive(locked && !p.Owned);

        // Buying is enabled only for an item that is neither owned nor locked.
        BuySellBtn.isEnabled        = !p.Owned && !locked;
        BuySellBtn.UpdateColor(true);
    }

	public void OnBuySellButton()
	{
        // Disabled while the request is pending. UpdateBuySellInfo enables it again from the
        // callback or on the next centring.
        BuySellBtn.isEnabled        = false;

        Dictionary<string, object>	req	= new Dictionary<string, object>();
        req.Add("itemid", _current.ID);
        req.Add("id", _local.ActiveProfile.ID);
        // The request carries the item ID and the profile ID; the reply carries the new funds and
        // the bought item's ID.
        _api.SendRequest("/buyitem/", req, BuyItemCallback, null);
        return;
    }

    private void BuyItemCallback(APIResponse	r)
    {
        if (r.IsResponseSuccess())
        {
            // Funds come from the server's reply rather than from a local subtraction.
            _local.Funds        = SSTools.GetDictInt("funds", r.Dict);
            int itemid          = SSTools.GetDictInt("itemid", r.Dict);

            AccessoryProperties selected    = FindAccessory(itemid);
            if (selected)
            {
                selected.Owned              = true;
            }
            // If another item was centred meanwhile, only ownership is recorded; fitting, saving
            // and the button refresh happen only when the bought item is still centred.
            if (_current == selected)
            {
                _vehicle.SetAccessory(_type, _current.ID);

                _local.Save(_data);

                UpdateBuySellInfo(selected);
            }
            _manager.Notification.Add(LocalizationManager.instance.localizationMap["You bought '"] + selected.Name + "'", true);

            UpdateFunds();
        }
        else if (r.Error == "errNoFunds")
        {
            // Refreshing recomputes the lock from the current funds and enables the button again
            // when allowed.
            _manager.Notification.Add("Not enough funds!", false);
            UpdateBuySellInfo(_current);
        }
        else
        {
            _manager.Notification.Add("Transaction failed, please try again later!", false);
            UpdateBuySellInfo(_current);
        }
    }

    /// <summary>
    /// On success, ownership is cleared. If the sold item is centred, the vehicle's accessory of
    /// this type is set to 0, and funds are shown from the reply.
    /// </summary>
    private void SellItemCallback(APIResponse	r)
    {
        if (r.IsResponseSuccess())
        {
            _local.Funds        = SSTools.GetDictInt("funds", r.Dict);
            int itemid          = SSTools.GetDictInt("itemid", r.Dict);

            AccessoryProperties selected    = FindAccessory(itemid);
            selected.Owned                  = false;
            if (_current == selected)
            {
                _vehicle.SetAccessory(_type, 0);
            }

            _local.Save(_data);

            _manager.Notification.Add("You sell your '" + selected.Name + "'", true);

            Funds.text = "$" + _local.Funds.ToString();
        }
        else if (r.Error == "errNoItem")
        {
            _manager.Notification.Add("You don't own this vehicle!", false);
        }
        else
        {
            _manager.Notification.Add("Transaction failed, please try again later!", false);
        }
    }

    /// <summary>
    /// Linear search of the current type's list; returns null when the ID is not in it.
    /// </summary>
    AccessoryProperties FindAccessory(int id)
    {
        foreach (AccessoryProperties a in _accessories)
        {
            if (a.ID == id)
            {
                return a;
            }
        }
        return null;
    }

    public void OnBuyIAP()
    {
        DoBuyIAP(_current.IAPId);
    }

    /// <summary>
    /// The base handles the purchase itself; on success the centred item's buttons and lock text
    /// are refreshed.
    /// </summary>
    public override void OnBuyIAPCompleted(APIResponse r)
    {
        base.OnBuyIAPCompleted(r);
        if (r.IsResponseSuccess())
        {
            UpdateBuySellInfo(_current);
        }
    }

	public VehicleInputManager	VIM {
		set { _vim = value; }
	}
	public AccessoryType		AccessoryType {
		get { return _type; }
		set { _type	= value; }
	}

    public List<AccessoryProperties>	Accessories { 
        get { return _accessories; }
        set { _accessories = value; }
    }
    
    
    
    /// <summary>
    /// Raised by OnFadeInStarted and cleared by Update after the one-time layout.
    /// </summary>
    private bool							_init;
	/// <summary>
	/// The grid item to centre after a rebuild.
	/// </summary>
	private Transform						_initialCenterOn;
	/// <summary>
	/// The centred item, shown on the vehicle as a preview.
	/// </summary>
	private AccessoryProperties				_current;
	private VehicleProperties				_vehicle;
	private VehicleInputManager				_vim;
	private AccessoryType					_type;
	private List<AccessoryProperties>		_accessories;
}
