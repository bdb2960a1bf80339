/*
 * Popup offering a rewarded action of type 1 to 3. Show sets the text, stores the callbacks and
 * fades in with TweenAlpha. OK or Cancel runs its callback and fades out, then OnFinished
 * deactivates the object.
 */
using UnityEngine;

public class OfferUI : MonoBehaviour
{
  public UILabel Description;
  SSTools.CallbackArg _okCallback;
  SSTools.Callback _cancelCallback;
  EventDelegate _onFinishedDelegate = null;
  int _type;

  void Hide()
  {
    TweenAlpha twa = GetComponent<TweenAlpha>();
    // Created once and removed in OnFinished, so the deactivation does not fire again after the
    // next fade-in.
    if (_onFinishedDelegate == null) {
      _onFinishedDelegate = new EventDelegate(OnFinished);
    }
    twa.SetOnFinished(_onFinishedDelegate);
    twa.PlayReverse(); 
  }

  void OnFinished()
  {
    GetComponent<TweenAlpha>().RemoveOnFinished(_onFinishedDelegate);
    gameObject.SetActive(false);
  }

  // Callbacks from UI
  public void OnOk()
  {
    if (_okCallback != null) {
      _okCallback(_type);
    }

    Hide();
  }

  public void OnCancel()
  {
    if (_cancelCallback != null) {
      _cancelCallback();
    }

    Hide();
  }

  public void Show(int type, int adValue, SSTools.CallbackArg okCallback, SSTools.Callback cancelCallback)
  {
    _type = type;

    if (type == 1) {
      // Only type 1 is localized, with the amount between two looked-up parts; other types outside
      // 1 to 3 keep the previous text.
      Description.text = LocalizationManager.instance.localizationMap["View ad to receive [FFFF00]$"] + adValue.ToString() + LocalizationManager.instance.localizationMap["[-] in game funds!"];
    } else if (type == 2) {
      Description.text = "View ad to\nburn instantly [FF0000]1000KG[-] garbage!";
    }
    else if (type == 3)
    {
      Description.text = "View ad to get your vehicle cleaned!";
    }

    _okCallback = okCallback;
    _cancelCallback = cancelCallback;

    gameObject.SetActive(true);

    TweenAlpha twa = GetComponent<TweenAlpha>();
    // Clearing onFinished drops any leftover hide handler, and value 0 starts the fade from
    // transparent.
    twa.onFinished.Clear();
    twa.value = 0;
    twa.PlayForward();
  }
}
