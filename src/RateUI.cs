/*
 * Shows a rating prompt that fades in through a TweenAlpha, runs the caller's OK or cancel
 * callback, then fades out and deactivates itself.
 */
using UnityEngine;

public class RateUI : MonoBehaviour
{
    public UILabel Description;

    private SSTools.Callback _okCallback;
    private SSTools.Callback _cancelCallback;

    private EventDelegate _onFinishedDelegate;

    /// <summary>
    /// The delegate is made once and reused, so OnFinished removes the same instance that was
    /// added.
    /// </summary>
    private void Hide()
    {
        var alpha = GetComponent<TweenAlpha>();
        if (_onFinishedDelegate == null)
            _onFinishedDelegate = new EventDelegate(OnFinished);
        alpha.SetOnFinished(_onFinishedDelegate);
        alpha.PlayReverse();
    }

    private void OnFinished()
    {
        GetComponent<TweenAlpha>().RemoveOnFinished(_onFinishedDelegate);
        gameObject.SetActive(false);
    }

    public void OnOk()
    {
        if (_okCallback != null)
            _okCallback();
        Hide();
    }

    public void OnCancel()
    {
        if (_cancelCallback != null)
            _cancelCallback();
        Hide();
    }

    /// <summary>
    /// The offer is five times adValue, e.g. 20 gives $100. Clearing onFinished stops a pending
    /// hide from deactivating the panel just shown.
    /// </summary>
    public void Show(int adValue, SSTools.Callback okCallback, SSTools.Callback cancelCallback)
    {
        Description.text = "Like the game? Please rate us and get $" + (adValue * 5) +
                           " in game funds!";
        _okCallback = okCallback;
        _cancelCallback = cancelCallback;

        gameObject.SetActive(true);
        var alpha = GetComponent<TweenAlpha>();
        alpha.onFinished.Clear();
        alpha.value = 0f;
        alpha.PlayForward();
    }
}
