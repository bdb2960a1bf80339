using UnityEngine;
using System;

/// <summary>
/// Fuel dialog, the twin of BuyWaterUI: the bar picks the tank level to buy up to, paid with
/// funds or granted after an ad. Callbacks get the litres bought in thousandths.
/// </summary>
public class BuyFuelUI : MonoBehaviour {
	public UILabel Liters;
	public UILabel Price;
	public UISlider Tank;
	public UILabel PayAdsLbl;

	private float _tankCapacity;
	private float _currentFuel;
	private float _fuelPrice;
	private int _adValue;
	private bool _adValuesActive;
	private bool _done;
	private SSTools.CallbackArg _onBuyCallback;
	private SSTools.CallbackArg _onAdsCallback;
	private SSTools.Callback _onCancelCallback;

	/// <summary>
	/// Bar level minus the fuel already in the tank, e.g. capacity 100, fuel 40 and bar 0.7 give
	/// 30 litres, passed on as 30000.
	/// </summary>
	int GetBuyAmount() {
		return Mathf.RoundToInt((Tank.value * _tankCapacity - _currentFuel) * 1000);
	}

	public void OnBuyMoney() {
		if (_done)
			return;

		if (_onBuyCallback != null)
			_onBuyCallback(GetBuyAmount());
		Hide();
	}

	void OnBuyAds() {
		if (_done || UnityCallSDK.Instance == null)
			return;

		UnityCallSDK.Instance.ADForFuel(delegate () {
			int val = GetBuyAmount();
			if (val == 0)
				return;
			if (_onAdsCallback != null)
				_onAdsCallback(val);
			Hide();
		});
	}

	/// <summary>
	/// The first press moves the bar to what _adValue buys (capped at a full tank); the next press
	/// plays the ad.
	/// </summary>
	public void SetAdsValues() {
		if (_adValuesActive) {
			OnBuyAds();
			return;
		}

		float amt = Mathf.Min(_adValue / _fuelPrice, _tankCapacity - _currentFuel);
		Tank.value = (_currentFuel + amt) / _tankCapacity;
		UpdatePrice(amt);
		_adValuesActive = true;
		PayAdsLbl.text = "View Ad & Add Fuel";
	}

	void Hide() {
		TweenAlpha ta = GetComponent<TweenAlpha>();
		ta.SetOnFinished(delegate () {
			gameObject.SetActive(false);
		});
		ta.PlayReverse();
		_done = true;
	}

	public void OnBuyCancel() {
		if (_done)
			return;

		Hide();
		if (_onCancelCallback != null)
			_onCancelCallback();
	}

	public void Show(float tankCapacity, float currentFuel, float fuelPrice, int adValue, bool ads, SSTools.CallbackArg buyMoneyCallback, SSTools.CallbackArg buyAdsCallback, SSTools.Callback cancelCallback) {
		_done = false;
		_tankCapacity = tankCapacity;
		_currentFuel = currentFuel;
		_fuelPrice = fuelPrice;
		_adValue = adValue;
		_onBuyCallback = buyMoneyCallback;
		_onAdsCallback = buyAdsCallback;
		_onCancelCallback = cancelCallback;
		_adValuesActive = false;
		gameObject.SetActive(true);
		Tank.value = _currentFuel / _tankCapacity;
		UpdatePrice(0);
		PayAdsLbl.text = ads ? "View ad to receive free fuel!" : "Free fuel not available!";
		PayAdsLbl.GetComponentInParent<UIButton>().isEnabled = ads;

		TweenAlpha ta = GetComponent<TweenAlpha>();
		// Drops the deactivate handler a previous Hide left on the tween.
		ta.onFinished.Clear();
		ta.value = 0f;
		ta.PlayForward();
	}

	public void OnFuelAmountChanged() {
		float level = UIProgressBar.current.value * _tankCapacity;

		// Moving the bar drops the ad preview, so the ad button needs two presses again.
		if (_adValuesActive) {
			_adValuesActive = false;
			PayAdsLbl.text = "View ad to receive free fuel!";
		}
		// The bar cannot go below the current fuel and snaps back instead.
		if (level < _currentFuel)
			UIProgressBar.current.value = _currentFuel / _tankCapacity;
		else
			UpdatePrice(level - _currentFuel);
	}

	void UpdatePrice(float liters) {
		Liters.text = Math.Round(liters, 2).ToString();
		Price.text = "$" + Math.Round(liters * _fuelPrice, 2).ToString();
	}
}
