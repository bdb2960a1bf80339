using UnityEngine;

/// <summary>
/// Toll gate (or ferry) dialog: pay adValue times the gate's PriceInAdValue, or watch an ad. Same
/// shape as CarwashUI.
/// </summary>
public class TollUI : MonoBehaviour {

	public UILabel PayLbl;
	public UILabel AdLbl;

	// Blocks further presses after the first choice, until Show resets it.
	bool _done = false;

	SSTools.Callback _onBuyCallback;
	SSTools.Callback _onAdsCallback;
	SSTools.Callback _onCancelCallback;

	public void OnBuyMoney() {
		if (_done)
			return;

		if (_onBuyCallback != null)
			_onBuyCallback();
		Hide();
	}

	public void OnBuyAds() {
		if (_done)
			return;

		if (_onAdsCallback != null)
			_onAdsCallback();
		Hide();
	}

	public void OnBuyCancel() {
		if (_done)
			return;

		Hide();
		if (_onCancelCallback != null)
			_onCancelCallback();
	}

	void Hide() {
		TweenAlpha a = GetComponent<TweenAlpha>();
		a.SetOnFinished(() => {
			gameObject.SetActive(false);
		});
		a.PlayReverse();
		_done = true;
	}

	public void Show(int adValue, IWTollGate gate, bool ads, SSTools.Callback buyMoneyCallback, SSTools.Callback buyAdsCallback, SSTools.Callback cancelCallback) {
		_done = false;
		_onBuyCallback = buyMoneyCallback;
		_onAdsCallback = buyAdsCallback;
		_onCancelCallback = cancelCallback;

		gameObject.SetActive(true);

		AdLbl.text = ads ? "View ad to pass for free!" : "Free pass not available!";
		PayLbl.text = LocalizationManager.instance.localizationMap["Pay $"] + Mathf.RoundToInt(adValue * gate.PriceInAdValue);
		AdLbl.GetComponentInParent<UIButton>().isEnabled = ads;

		TweenAlpha t = GetComponent<TweenAlpha>();
		// Clears the handler a previous Hide left on the tween.
		t.onFinished.Clear();
		t.value = 0f;
		t.PlayForward();
	}
}
