/*
 * Runs the car wash popup, which offers a paid wash or a free wash for watching an ad. Show stores
 * the callbacks and fills the labels. It enables the ad button only when ads are available, then
 * fades in. Only the first button press counts. Hide fades out and turns the object off when the
 * fade finishes.
 */
using UnityEngine;

public class CarwashUI : MonoBehaviour  {

    public UILabel     PayLbl;
    public UILabel     AdLbl;

    bool               _done = false;

    SSTools.Callback   _onBuyCallback;
    SSTools.Callback   _onAdsCallback;
    SSTools.Callback   _onCancelCallback;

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

    void Hide() {
        var a = GetComponent<TweenAlpha>();
        a.SetOnFinished(() => {
            gameObject.SetActive(false);
        });
        a.PlayReverse();

        // Blocks further presses until the next Show resets the flag.
        _done = true;
    }

    public void OnBuyCancel() {
        if (_done)
            return;

        // Unlike buy and ads, cancel hides before it runs its callback.
        Hide();

        if (_onCancelCallback != null)
            _onCancelCallback();
    }


    public void Show(int adValue, bool ads, SSTools.Callback buyMoneyCallback, SSTools.Callback buyAdsCallback, SSTools.Callback cancelCallback) {
        _done = false;
        _onBuyCallback = buyMoneyCallback;
        _onAdsCallback = buyAdsCallback;
        _onCancelCallback = cancelCallback;

        gameObject.SetActive(true);

        AdLbl.text  = !ads ? LocalizationManager.instance.localizationMap["Free wash not available!"] : LocalizationManager.instance.localizationMap["View ad to receive free wash!"];
        PayLbl.text = LocalizationManager.instance.localizationMap["Pay $"] + adValue;
        UIButton ub = AdLbl.GetComponentInParent<UIButton>();
        ub.isEnabled = ads;

        var t = GetComponent<TweenAlpha>();
        // Clears the handler left by a previous Hide, so this fade-in does not turn the popup off.
        t.onFinished.Clear();
        t.value = 0.0f;
        t.PlayForward();
    }
}
