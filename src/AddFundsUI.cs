/*
 * Drives a funds dialog that fades in and out with a TweenAlpha. Show stores three callbacks, sets
 * up the ad label and its button, labels each purchase button from the store product that matches
 * the button's GameObject name, and starts the fade-in. Cancel and buy hide the dialog at once,
 * while the ad button hides it only after the ad completes. Hide sets _done, so clicks are ignored
 * until the next Show.
 */
using UnityEngine;
using static SSTools;
using UnityEngine.Purchasing;

public class AddFundsUI : MonoBehaviour
{
	public GameObject[] BuyFundsBtn;
	public UILabel AdsLbl;
	int _adValue;
	bool _done;
	CallbackArg _onBuyCallback;
	Callback _onAdsCallback;
	Callback _onCancelCallback;
	void Hide(){
		var t=GetComponent<TweenAlpha> ();
		t.SetOnFinished(() => { gameObject.SetActive(false);});
		t.PlayReverse ();
		_done = true;
	}

	public void OnBuyCancel(){
		if (_done) {
			return;
		}
		Hide ();
		if (_onCancelCallback != null) {
			_onCancelCallback ();
		}
	}
    public void BuyFunds()
    {
		if (_done) {
			return;
		}
        if (_onBuyCallback != null )
        {
			// The clicked button's GameObject name picks the SDK purchase call, and an unknown
			// name buys nothing; _onBuyCallback only gates the call and is not invoked.
			switch (UIButton.current.name)
			{
			case "com.jallerel.fes.12k":
				UnityCallSDK.Instance.Coin_2w ();
				break;
			case "com.jallerel.fes.30k":
				UnityCallSDK.Instance.Coin_5w ();
				break;
			case "com.jallerel.fes.100k":
				UnityCallSDK.Instance.Coin_10w ();
				break;
			default:
				break;
			}
        }
		Hide ();
    }
	public void BuyAds(){
		if (_done) {
			return;
		}
		if (_onAdsCallback != null) {
			// Hide runs inside the completion callback, so the dialog stays open and keeps taking
			// clicks until the ad finishes.
			UnityCallSDK.Instance.ADForMoney (() => {
				_onAdsCallback ();
				Hide ();
			});
		}
	}
	public void Show(int adValue, bool ads, CallbackArg buyFundsCallback, Callback buyAdsCallback, Callback cancelCallback){
		_done = false;
		_adValue = adValue;
		_onBuyCallback = buyFundsCallback;
		_onAdsCallback = buyAdsCallback;
		_onCancelCallback = cancelCallback;
		gameObject.SetActive (true);
		if (ads && adValue > 0) {
			AdsLbl.text = LocalizationManager.instance.localizationMap["View ad to receive $"] + adValue.ToString () + "!";
		} else {
			AdsLbl.text = "Sorry��free funds not available!";
		}
		var btn= AdsLbl.GetComponentInParent<UIButton> ();
		// Enabled only when ads are allowed and the reward is positive, so an adValue of 0
		// disables it.
		btn.isEnabled = ads && adValue > 0;
        foreach (var buyBtn in BuyFundsBtn)
        {
            var lbl = buyBtn.GetComponentInChildren<UILabel>();
            var product = IAPManager.Instance.GetProduct(buyBtn.name);
            // A button whose name matches no product keeps its current label.
            if (product != null)
            {
                string price = product.metadata.localizedPriceString;
                lbl.text = LocalizationManager.instance.localizationMap["Buy"] + product.metadata.localizedTitle + " (" + price + ")";
            }
        }

		var ta = GetComponent<TweenAlpha> ();
		// Clears the deactivation left by an earlier Hide, so the fade-in does not switch the
		// dialog off when it finishes.
		ta.onFinished.Clear();
		ta.value = 0.0f;
		ta.PlayForward ();
	}
}
