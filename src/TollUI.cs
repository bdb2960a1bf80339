using UnityEngine;

/// <summary>
/// Toll gate (or ferry) dialog: pay adValue times the gate's PriceInAdValue, or watch an ad; the
/// car wash dialog with its own price and ad text.
/// </summary>
public class TollUI : CarwashUI {

	public void Show(int adValue, IWTollGate gate, bool ads, SSTools.Callback buyMoneyCallback, SSTools.Callback buyAdsCallback, SSTools.Callback cancelCallback) {
		Show(Mathf.RoundToInt(adValue * gate.PriceInAdValue), ads, buyMoneyCallback, buyAdsCallback, cancelCallback);
		AdLbl.text = ads ? "View ad to pass for free!" : "Free pass not available!";
	}
}
