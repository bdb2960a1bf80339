/*
 * Menu sheet that lists the current vehicle's wheels in a scrolling grid, lets the player centre
 * one to preview it, and buys it through a server request or an in-app purchase. ActivateSheet
 * loads the vehicle, which OnFadeInStarted needs when it rebuilds the grid items and picks the
 * item to centre. The next Update then lays out and centres the grid. When centring finishes, the
 * centred label is highlighted, the wheel is recorded as _current, and UpdateBuySellInfo refreshes
 * the button, price, lock message and the wheels shown on the vehicle. Purchase replies update
 * funds and ownership.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;


public class WheelsSheet : SSMenuSheet {
    // Inspector properties    
    public GameObject MenuItemPrefab;

    public UIGrid Grid;

    public UICenterOnChild CoC;

    public UIButton BuySellBtn;

    public Color CenteredColor;

    public Color DefaultColor;

    public UILabel ItemPrice;

    public GarageSheet Garage;

    // Private propreties
    private bool _init = false;
    private Transform _initialCenterOn;
    private WheelProperties _current = null;
    private VehicleProperties _vehicle;
    private VehicleInputManager _vim = null;

    // Public properties
    public VehicleInputManager VIM {
        set {
            // Switching to a different manager clears the selection, so the next fade-in starts
            // from the vehicle's own wheel.
            if (_vim != value) {
                _current = null;
            }
            _vim = value;
        }
    }

    // Public methods
    protected override void Awake() {
        base.Awake();

        CoC.onFinished += OnCenterFinished;
    }

    protected override void Update() {
        base.Update();

        // A one-shot step armed by OnFadeInStarted. Panel anchors update first, then grid
        // positions, then centring, each using the results of the step before.
        if (_init) {
            _init = false;
            UIPanel panel = NGUITools.FindInParents<UIPanel>(Grid.gameObject);
            panel.UpdateAnchors();
            Grid.Reposition();
            CoC.CenterOn(_initialCenterOn);
        }
    }

    public override void OnFadeInStarted() {
        base.OnFadeInStarted();

        List<Transform> childs = Grid.GetChildList();

        foreach (Transform child in childs) {
            // DestroyImmediate removes the old items at once; a deferred Destroy would leave them
            // as grid children until the end of the frame.
            DestroyImmediate(child.gameObject);
        }

        // The selection survives later fade-ins; only the first one, or the first after a manager
        // change, falls back to the vehicle's current wheel.
        if (_current == null) {
            _current = _vehicle.GetWheel();
        }

        List<WheelProperties> list = new List<WheelProperties>(_vehicle.Wheels);

        // Sorts by UnlockValue, then by price ascending, then by name on equal prices. UnlockValue
        // is always 0, so price decides. Example: prices 200, 0, -1 sort as -1, 0, 200.
        list.Sort((WheelProperties x, WheelProperties y) => {
            if (x.UnlockValue != y.UnlockValue) {
                return (x.UnlockValue - y.UnlockValue);
            }
            else if (x.Price == y.Price) {
                return x.Name.CompareTo(y.Name);
            } 
            else { 
                return (x.Price - y.Price);
            }
        });

        foreach (WheelProperties w in list) {
            GameObject item = NGUITools.AddChild(Grid.gameObject, MenuItemPrefab);
            UILabel label = item.GetComponentInChildren<UILabel>();

            label.text = w.Name;
            item.GetComponent<Tag>().ObjectValue = w;

            if (_current.ID == w.ID) {
                _initialCenterOn = item.transform;
            }
        }

        // With no wheels the button stays disabled; otherwise UpdateBuySellInfo sets it after
        // centring.
        BuySellBtn.isEnabled = (list.Count > 0);

        _init = true;
    }

    public override void ActivateSheet() {
        base.ActivateSheet();

        _vehicle = _data.GetVehicle(_local.VehicleID);
    }

    public override void DeactivateSheet() {
        base.DeactivateSheet();

        if (_data) {
            _local.Save(_data);
        }
    }

    // Private methods
    private void OnCenterFinished() {
        GameObject target = CoC.centeredObject;

        if (target == null) {
            return;
        }

        Tag tag = target.GetComponent<Tag>();

        if (tag == null) {
            return;
        }

        // Every label is reset to the default colour before the centred one is tinted, so only one
        // item is ever highlighted.
        for (int i = 0; i < Grid.transform.childCount; ++i) {
            Transform child = Grid.transform.GetChild(i);
            UILabel label = child.GetComponentInChildren<UILabel>();
            label.color = DefaultColor;
        }

        UILabel centeredLabel = target.GetComponentInChildren<UILabel>();
        centeredLabel.color = CenteredColor;

        WheelProperties selected = tag.ObjectValue as WheelProperties;
        
        UpdateBuySellInfo(selected);

        _current = selected;
    }

    private void UpdateBuySellInfo(WheelProperties p) {
        // The wheel is locked if the vehicle has too few fires, the player has too few funds, or
        // the price is negative. Example: a price of 300 with funds of 250 is locked, and the
        // message shows $50.
        bool locked = (p.UnlockValue > _vehicle.Fires || p.Price > _local.Funds || p.Price < 0);
        UILabel label = BuySellBtn.GetComponentInChildren<UILabel>();

        if (p.Owned) {
            // Centring an owned wheel makes it the vehicle's active wheel at once, with no button
            // press.
            _vehicle.ActiveWheel = p.ID;

            label.text = LocalizationManager.instance.localizationMap["Owned"];
            label.color = DefaultColor;

            ItemPrice.text = string.Empty;
        }
        else {
            label.text = LocalizationManager.instance.localizationMap["Buy"];
            label.color = Color.green;
            if (p.Price > 0) {
                ItemPrice.text = "$" + p.Price.ToString();
            }
            else {
                ItemPrice.text = string.Empty;
            }

            // Update locked message
            WidgetHelper wh = Locked.GetComponent<WidgetHelper>();

            // The message checks the lock conditions in the same order, and the first match wins;
            // a negative price shows the store product's description when IAPId is set.
            if (p.UnlockValue > _vehicle.Fires) {
                (wh.Widgets[0] as UILabel).text = (p.UnlockValue - _vehicle.Fires).ToString() + " 火力, $" + p.Price;
            }
            else if (p.Price > _local.Funds) {
                (wh.Widgets[0] as UILabel).text = LocalizationManager.instance.localizationMap[" needed"] + "$" + (p.Price - _local.Funds).ToString();
            }
            else if (p.Price < 0) {
                if (!string.IsNullOrEmpty(p.IAPId)) {
                    Product product = IAPManager.Instance.GetProduct(p.IAPId);
                    (wh.Widgets[0] as UILabel).text = product.metadata.localizedDescription;
                }
                else {
                    (wh.Widgets[0] as UILabel).text = string.Empty;
                }
            }
            else {
                (wh.Widgets[0] as UILabel).text = string.Empty;
            }
        }
         
        BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);
        Locked.SetActive(locked && !p.Owned);
        BuySellBtn.isEnabled = (!p.Owned && !locked);
        BuySellBtn.UpdateColor(true);

        // The centred wheel is applied to the vehicle even when it isn't owned, so _vim must be
        // assigned before any centring finishes.
        _vim.SetWheels(p);
    }

    public void OnBuySellButton() {
        // Disabled so one tap sends one request. It is enabled again only by UpdateBuySellInfo:
        // after the reply (for the still-centred wheel on a success), or on the next centring.
        BuySellBtn.isEnabled = false;

        // The request carries the centred wheel's ID and the active profile's ID.
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("itemid", _current.ID);
        dict.Add("id", _local.ActiveProfile.ID);
        _api.SendRequest("/buyitem/", dict, BuyItemCallback, null);
    }

    private void BuyItemCallback(APIResponse r) {
        // The wheel is looked up from the returned itemid, not from _current, because the player
        // may have centred another wheel while waiting. Only if it is still centred is it made
        // active, saved and refreshed.
        if (r.IsResponseSuccess()) {
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            int itemID = SSTools.GetDictInt("itemid", r.Dict);
            WheelProperties w = _vehicle.GetWheel(itemID);
            w.Owned = true;
            if (_current == w) {
                _vehicle.ActiveWheel = _current.ID;
                _local.Save(_data);
                UpdateBuySellInfo(w);
            }

            _manager.Notification.Add(LocalizationManager.instance.localizationMap["You bought '"] + w.Name + "'", true);

            UpdateFunds();
        }
        else {
            if (r.Error == "errNoFunds") {
                _manager.Notification.Add("Not enough funds!", false);
            }
            else {
                _manager.Notification.Add("Transaction failed, please try again later!", false);
            }
            // On failure, refreshing the still-centred wheel re-enables the button that
            // OnBuySellButton disabled.
            UpdateBuySellInfo(_current);
        }
    }

    private void SellItemCallback(APIResponse r) {
        if (r.IsResponseSuccess()) {
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            int itemID = SSTools.GetDictInt("itemid", r.Dict);
            WheelProperties w = _vehicle.GetWheel(itemID);
            // If the sold wheel is centred, the active wheel falls back to ID 0, which
            // WheelProperties always treats as owned.
            w.Owned = false;
            if (_current == w) {
                _vehicle.ActiveWheel = 0;
            }
            _local.Save(_data);

            _manager.Notification.Add("You sell your '" + w.Name + "'", true);
            UpdateBuySellInfo(w);
            UpdateFunds();
        }
        else {
            if (r.Error == "errNoItem") {
                _manager.Notification.Add("You don't own this vehicle!", false);
            }
            else {
                _manager.Notification.Add("Transaction failed, please try again later!", false);
            }
        }
    }

    public void OnBuyIAP() {
        DoBuyIAP(_current.IAPId);
    }

    public override void OnBuyIAPCompleted(APIResponse r) {
        base.OnBuyIAPCompleted(r);
        if (r.IsResponseSuccess()) {
            // A successful store purchase refreshes the centred wheel so the IAP button and lock
            // state update.
            UpdateBuySellInfo(_current);
        }
    }

    protected override string GetActiveIAPItem() {
        // Returns the centred wheel's store ID when it has one, otherwise the base class's choice.
        if (_current != null && !string.IsNullOrEmpty(_current.IAPId)) {
            return _current.IAPId;
        }

        return base.GetActiveIAPItem();
    }
}
