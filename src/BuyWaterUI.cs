/*
 * Runs a dialog for topping up a vehicle's suppressant tank, where a slider sets the target fill
 * level. Show loads the vehicle's figures and callbacks and fades the panel in, and
 * OnFuelAmountChanged keeps the slider at or above the current fill while refreshing the labels.
 * Paying with money or cancelling reports through a callback and fades the panel out; an ad
 * purchase does so only after the ad completes and only if it adds something.
 */
using UnityEngine;
using System;
using static SSTools;

public class BuyWaterUI : MonoBehaviour {
    public UILabel Liters;
    public UILabel Price;
    public UILabel Effectiveness;
    public UISlider Tank;
    public UILabel PayAdsLbl;
    [SerializeField]
    private float _suppressantPrice = 1.012f;
    private float _tankCapacity;
    private float _currentAmount;
    private float _suppressant;
    private int _adValue;
    private bool _adValuesActive;
    private bool _done;
    private CallbackArg _onBuyCallback;
    private CallbackArg _onAdsCallback;
    private Callback _onCancelCallback;
    /// <summary>
    /// The amount bought is the slider's fill in liters minus what the tank holds, sent in
    /// thousandths: capacity 10, current 2, slider 0.5 gives 3 liters, value 3000.
    /// </summary>
    public void OnBuyMoney() {
        if(_done) {
            return;
        }

        float percentBar = Tank.value;
        float price = percentBar * _tankCapacity;
        float buyAmount = price - _currentAmount;
        int val = Mathf.RoundToInt(buyAmount*1000);
        if(_onBuyCallback != null) {
            _onBuyCallback(val);
        }
        Hide();
    }
    void OnBuyAds() {
        if(_done) {
            return;
        }

        if(UnityCallSDK.Instance == null)
            return;

        // The slider is read when the ad's completion delegate runs, and a rounded amount of zero
        // leaves the panel open without calling back.
        UnityCallSDK.Instance.ADForWater(delegate () {
            float percentBar = Tank.value;
            float price = percentBar * _tankCapacity;
            float buyAmount = price - _currentAmount;
            int val = Mathf.RoundToInt(buyAmount*1000);
            if(val == 0) {
                return;
            }
            if(_onAdsCallback != null) {
                _onAdsCallback(val);
            }
            Hide();
        }
        );
    }
    /// <summary>
    /// This is a two-step button: the first press previews the free amount on the slider, and a
    /// second press with the preview still active starts the ad purchase.
    /// </summary>
    public void SetAdsValues() {
        if (_adValuesActive) {
            OnBuyAds();
        }
        else {
            // Free liters are the ad value divided by the unit price, capped to the space left:
            // with capacity 10 and 7 held, only 3 are shown.
            float amt = _adValue / _suppressantPrice;
            float amount = _currentAmount + amt;
            if (amount > _tankCapacity)
            {
                amount = _tankCapacity;
                amt = _tankCapacity - _currentAmount;
            }
            Tank.value = amount / _tankCapacity;
            UpdateEffectiveness(amt);

            // The flag is set after the slider moves, so if that move runs OnFuelAmountChanged,
            // the handler still finds it false and keeps the preview.
            _adValuesActive = true;
            PayAdsLbl.text = LocalizationManager.instance.localizationMap["View Ad & Add Suppressant"];
        }
    }
    /// <summary>
    /// Setting _done at once, rather than when the fade ends, makes clicks during the fade-out
    /// ignored.
    /// </summary>
    void Hide() {
        TweenAlpha ti = GetComponent<TweenAlpha>();

        ti.SetOnFinished(delegate() {
            gameObject.SetActive(false);
        });

        ti.PlayReverse();

        _done = true;
    }
    public void OnBuyCancel() {
        if(_done) {
            return;
        }

        Hide();
        if(_onCancelCallback != null) {
            _onCancelCallback();
        }
    }
    public void Show(VehicleProperties vp, float suppressantPrice, int adValue, bool ads, CallbackArg buyMoneyCallback, CallbackArg buyAdsCallback, Callback cancelCallback) {
        _done = false;

        _tankCapacity = vp.WaterCapacity;
        _currentAmount = vp.Water * vp.Suppressant;
        _suppressantPrice = suppressantPrice;
        _suppressant = vp.Suppressant;
        _adValue = adValue;
        _onBuyCallback = buyMoneyCallback;
        _onAdsCallback = buyAdsCallback;
        _onCancelCallback = cancelCallback;
        _adValuesActive = false;
        Tank.value = _currentAmount / _tankCapacity;
        Liters.text = "0.00";
        Price.text = "$0.00";
        UpdateEffectiveness(0);
        gameObject.SetActive(true);
        PayAdsLbl.text = ads? LocalizationManager.instance.localizationMap["View add to receive free suppressant!"] : LocalizationManager.instance.localizationMap["Free suppressant not available!"];
        UIButton btn = PayAdsLbl.GetComponentInParent<UIButton>();
        btn.isEnabled = ads;

        //play tween
        TweenAlpha played = GetComponent<TweenAlpha>();
        // Clearing the finish actions drops the deactivation that Hide registered, which would
        // otherwise switch the panel off when the fade-in ends.
        played.onFinished.Clear();
        played.value = 0f;
        played.PlayForward();
    }

    public void OnFuelAmountChanged() {
        float percentBar = UIProgressBar.current.value;
        float price = percentBar * _tankCapacity;
        float buyAmount = price - _currentAmount;

        if (_adValuesActive)
        {
            _adValuesActive = false;
            PayAdsLbl.text = LocalizationManager.instance.localizationMap["View add to receive free suppressant!"];
        }
        // The slider can't go below what the tank already holds, so it snaps back to the current
        // fill.
        if (price < _currentAmount) {
            UIProgressBar.current.value = _currentAmount / _tankCapacity;
        }
        else {
            UpdateEffectiveness(buyAmount);
        }
    }

    void UpdateEffectiveness(float buyamt) {
        Liters.text = Math.Round(buyamt, 2).ToString();
        Price.text = "$" + Math.Round(buyamt * _suppressantPrice, 2).ToString();

        // Effectiveness rises linearly from 100% when empty to 300% when full: capacity 10,
        // current 2 and 3 bought give 200%.
        Effectiveness.text = Math.Round(100.0f + (_currentAmount + buyamt) / _tankCapacity * 200, 2).ToString() + "%";
    }
}
