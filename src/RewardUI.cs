/*
 * Shows an end-of-mission reward panel: three counters count up, the player may watch an ad for
 * extra money or jump to a listed fire, and OK pays the total through the caller's callback. Ad
 * money arrives through UpdateAdStatus and is chained onto the reward count-up by
 * OnRewardCompleted. _done, set when the panel starts hiding, stops further payouts and chaining.
 */
using UnityEngine;

public class RewardUI : MonoBehaviour
{
    public UILabel AdLbl;
    public ProgressScroller Reward;
    public ProgressScroller Water;
    public ProgressScroller Unlocks;
    public UIButton Emergency;

    private bool _done;
    private bool _animDone;
    private int _baseReward;
    private int _admoney;

    private SSTools.Callback _onAdCallback;
    private SSTools.CallbackArg _onOkCallback;

    public void OnEnable()
    {
        // Reports a completed game-progress event each time the panel is enabled.
        UnityCallSDK.U3dCallSDKGameProgress("Completed", string.Empty, string.Empty, string.Empty, string.Empty);
    }

    public void OnOk()
    {
        if (_done == true)
            return;

        // Pays the base reward plus any ad money not yet folded into it.
        if (_onOkCallback != null)
            _onOkCallback(_baseReward + _admoney);

        Hide();
    }

    private void Hide()
    {
        var alpha = GetComponent<TweenAlpha>();
        alpha.SetOnFinished(() =>
        {
            gameObject.SetActive(false);
            if (GameManager.Instance().Local.IsAds())
                GameManager.Instance().Local.Ads.ShowBanner(true);
        });
        alpha.PlayReverse();
        // Set at once rather than when the fade ends, so clicks during the fade-out do nothing.
        _done = true;
    }

    public void OnBonus()
    {
        // Only requests an ad; any reward comes back later through UpdateAdStatus.
        if (_onAdCallback != null)
            _onAdCallback();
    }

    public void OnNavigateEmergency()
    {
        if (_done == true)
            return;

        // The fire comes from the Tag on the clicked button, filled by Show; OnOk then pays out
        // and hides.
        var data = UIButton.current.GetComponent<Tag>();
        (GameManager.Instance() as IWGameManager).OnNavigateToFire(data.ObjectValue as FireObjectData);

        OnOk();
    }

    // Use this for initialization
    public void Show(int adValue, bool ads, int reward, int unlocks, int water, FireObjectData fod,
        SSTools.CallbackArg okCallback, SSTools.Callback adCallback)
    {
        _done = false;

        _admoney = 0;

        _baseReward = reward;

        _animDone = false;

        _onAdCallback = adCallback;
        _onOkCallback = okCallback;

        // All counters start at 0; only the reward counter reports completion, which drives the
        // ad-money chain.
        Reward.ValueBegin = 0;
        Reward.ValueEnd = reward;

        Unlocks.ValueBegin = 0;
        Unlocks.ValueEnd = unlocks;

        Water.ValueBegin = 0;
        Water.ValueEnd = water;

        Water.PlayProgress(null);
        Reward.PlayProgress(OnRewardCompleted);
        Unlocks.PlayProgress(null);

        var emergencyTag = Emergency.GetComponent<Tag>();
        if (fod != null)
        {
            emergencyTag.ObjectValue = fod;
            var helper = Emergency.GetComponent<WidgetHelper>();
            var label = helper.Widgets[0] as UILabel;
            var sprite = helper.Widgets[1] as UISprite;
            label.text = SimpleGPSUI.GetLocaliziedName(fod.Name) + ", " + fod.LastGPSDistance +
                          LocalizationManager.instance.localizationMap[" km"];
            // Fire categories 1, 2 and 4 pick the colour and icon. Any other category keeps the
            // previous label colour and sprite.
            if (fod.Category == (int)FireCategory.eSimple)
            {
                label.color = SSTools.darkgreen;
                sprite.spriteName = "Fire_1_ico";
            }
            else if (fod.Category == (int)FireCategory.eNormal)
            {
                label.color = SSTools.orange;
                sprite.spriteName = "Fire_2_ico";
            }
            else if (fod.Category == (int)FireCategory.eDifficult)
            {
                label.color = Color.red;
                sprite.spriteName = "Fire_3_ico";
            }
        }
        else
        {
            emergencyTag.ObjectValue = null;
            var helper = Emergency.GetComponent<WidgetHelper>();
            var label = helper.Widgets[0] as UILabel;
            var sprite = helper.Widgets[1] as UISprite;
            label.text = string.Empty;
            sprite.spriteName = "Empty";
        }

        // The emergency button works only when a fire was given.
        Emergency.isEnabled = fod != null;

        gameObject.SetActive(true);

        AdLbl.text = ads == false
            ? "Free credits not available!"
            : LocalizationManager.instance.localizationMap["View ad to receive $"] + adValue.ToString();

        AdLbl.GetComponentInParent<UIButton>().isEnabled = ads;


        var alpha = GetComponent<TweenAlpha>();
        alpha.onFinished.Clear();
        alpha.value = 0f;
        alpha.PlayForward();

        // The banner ad stays hidden while the panel is up and returns when it hides.
        if (GameManager.Instance().Local.IsAds())
            GameManager.Instance().Local.Ads.ShowBanner(false);
    }

    public void UpdateAdStatus(bool ads, int adValue, bool reward)
    {
        AdLbl.text = ads == false
            ? "Free credits not available!"
            : LocalizationManager.instance.localizationMap["View ad to receive $"] + adValue.ToString();

        AdLbl.GetComponentInParent<UIButton>().isEnabled = ads;

        // Ad money waits in _admoney; if the count-up has ended it restarts now, otherwise
        // OnRewardCompleted takes it when the running one ends.
        if (reward == true)
        {
            _admoney += adValue;
            if (_animDone == true)
                OnRewardCompleted();
        }
    }

    private void OnRewardCompleted()
    {
        if (_done == true)
            return;

        // Counts from the old base to the new total and folds the ad money in, e.g. base 100 plus
        // 50 counts 100 to 150; the next callback finds nothing pending.
        if (_admoney > 0)
        {
            Reward.ValueBegin = _baseReward;
            Reward.ValueEnd = _admoney + _baseReward;
            _baseReward += _admoney;
            _admoney = 0;
            _animDone = false;
            Reward.PlayProgress(OnRewardCompleted);
            return;
        }

        // Reached once no ad money waits, so the count-up has finished.
        _animDone = true;
    }
}
