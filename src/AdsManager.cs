/*
 * Keeps ad state for the game without contacting any ad network. Video and banner setup do
 * nothing, both readiness checks return true, ShowRewardedVideo calls its callback at once, and
 * ShowVideo only marks an ad as visible. Initialize runs its setup once per instance.
 */
using UnityEngine;
using static SSTools;
using System;

public class AdsManager
{
    bool _showBanner;
    bool _bannerReady;
    Callback _onCompleted;
    string _userid;
    bool _adVisible;
    bool _init;

    public void SetUser(string id)
    {
        _userid = id;
    }

	public void Initialize()
	{
		if (_init)
		{
			return;
		}
		_init = true;
		
		InitializeVideo("YOUR_AD_GAME_ID", Globals.Beta);
    }

    void InitializeVideo(string gameid, bool dev)
	{
    }

    void InitializeBanner(string gameid, bool dev)
    {
    }

    public bool IsRewardedVideoReady()
    {
      return true;
    }

	public bool IsVideoReady()
	{
        return true;
    }

    public bool IsAdVisible()
    {
        return _adVisible;
    }

    public void ShowBanner(bool show)
    {
        _showBanner = show;
    }

    public void UnloadBanner()
    {
    }

    public void ShowRewardedVideo(Callback onCompleted)
    {
        // Runs synchronously, before this method returns; a null callback throws.
        onCompleted();
    }

    public void ShowVideo(Callback done = null)
    {
        // _adVisible stays true after this, because nothing in this class clears it.
        _adVisible = true;
    }

	public void OnPause(bool pauseStatus)
	{
	}

	public void HandleBannerLoaded(object sender, EventArgs args)
	{
		_bannerReady = true;
	}

    public void HandleBannerClosed(object sender, EventArgs args)
    {
    }
}
