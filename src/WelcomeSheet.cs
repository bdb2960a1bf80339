/*
 * Runs the game's welcome menu and the start of each session. On the first fade-in it registers or
 * re-saves the profile with the server, then sends an introduce request; that callback loads
 * funds, fires, items, owned vehicles, purchases, notices and achievement progress into the local
 * player state (_local) and game data (_data). Later fade-ins re-introduce only while offline, and
 * compare a snapshot of the save string to decide whether the save must be uploaded again. Buttons
 * open other sheets through _manager with camera animations. Fuel and suppressant purchases go to
 * the server, and their callbacks update the vehicle, funds and gauges.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Collections;

public class WelcomeSheet : SSMenuSheet
{
    /// <summary>
    /// Static, so it keeps its value for the whole process. The first OnFadeInStarted clears it, so
    /// the profile save and introduce sequence runs once per run.
    /// </summary>
    public static bool gbFirstTime = true;
    public DepotConfigurator DepConf;
    public UILabel FuelLevel;
    public UIButton FuelBtn;
    public UISprite FuelFace;
    public UILabel WaterLevel;
    public UIButton WaterBtn;
    public UISprite WaterFace;

    public MenuSheet ProfileSheet;
    public CameraPathAnimator ProfileAnim;

    public MenuSheet OptionsSheet;
    public CameraPathAnimator OptionsAnim;

    public MenuSheet ShopSheet;
    public CameraPathAnimator ShopAnim;

    public GarageSheet Garage;
    public CameraPathAnimator GarageAnim;

    public DepotSheet Depot;
    public CameraPathAnimator DepotAnim;

    public MenuSheet ChallengeSheet;
    public CameraPathAnimator ChallengeAnim;
    public TweenColor ChallengeTween;

    public MenuSheet Loadlevel;

    public ExitGameSheet ExitGame;
    public AudioClip StartEngine;

    public BuyFuelUI BuyFuel;
    public BuyWaterUI BuyWater;
    public MessageUI Message;
    public RateUI Rate;
    public ControlsSheet Controls;

    public UIButton AchievementsBtn;

    public BonusSheet BonusSheet;

    public UILabel Version;

    public TMPro.TMP_Text TMP_Funds;
    public TMPro.TMP_Text TMP_Fires;
    public TMPro.TMP_Text TMP_Vehicle;

    /// <summary>
    /// Set when the introduce callback arrives, whether or not it succeeded. OnStartGame uses it to
    /// choose between the "connecting" message and the "need internet" message.
    /// </summary>
    bool _introDone = false;
    /// <summary>
    /// Snapshot of the server save string, taken on the first fade-in and again when the Garage or
    /// Depot sheet opens. On a later fade-in, a differing string clears ServerSaved, so OnStartGame
    /// uploads the save again.
    /// </summary>
    string _saveState;

    /// <summary>
    /// Refreshes both gauges for the selected vehicle. The gauge methods return early on a null
    /// vehicle, so no selection leaves them unchanged.
    /// </summary>
    public override void ActivateSheet()
    {
        base.ActivateSheet();
        VehicleProperties v = _data.GetVehicle(_local.VehicleID);
        UpdateFuelUI(v);
        UpdateWaterUI(v);

        // The achievements button is shown only when services are enabled for the local player.
        AchievementsBtn.gameObject.SetActive(_local.Services);
        Version.text = Globals.VERSION;
    }

    /// <summary>
    /// Decides the network step for this fade-in. The first time, it registers or introduces the
    /// profile; afterwards it retries the introduce while offline, or reapplies depot properties
    /// while online.
    /// </summary>
    public override void OnFadeInStarted()
    {
        if(gbFirstTime)
        {
            gbFirstTime = false;
            AchievementManager.Instance.Initialize(_local.Services);

            _saveState = _local.GetSaveForServer(_data); // important first

            // An unsaved profile is registered first. SaveProfileCallback calls Introduce on every
            // outcome, so both branches lead to one introduce request.
            if (!_local.ActiveProfile.Saved)
            {
                SaveProfile(_local.ActiveProfile);
            }
            else
            {
                Introduce();
            }
        }
        else
        {
            if(!_local.Online)
            {
                Introduce();
            }
            else
            {
                DepConf.SetProperties(_data.DepotMods);
            }


            // Only checked while the last save counts as uploaded. If the save string changed
            // since the snapshot, the flag is cleared and the snapshot moves to the new string, so
            // the next comparison starts from here.
            if(_local.ServerSaved)
            {
                string s = _local.GetSaveForServer(_data);
                if(s != _saveState)
                {
                    _local.ServerSaved = false;
                    _saveState = s;
                }
            }
        }

        // Depot sounds play at half the effect volume, for example 0.8 becomes 0.4.
        DepConf.SetSoundVolume(_local.SoundFxVolume / 2f);
    }

    public override void OnFadeInCompleted()
    {
        base.OnFadeInCompleted();
        // Ads are initialized only once the fade-in has finished, after the base class handles
        // completion.
        _local.Ads.Initialize();
    }


    /// <summary>
    /// Handles the same success path as the first fade-in (save the profile or introduce it), then
    /// shows each newline-separated line of the response data as its own notification. A connection
    /// failure opens a modal message; any other error is shown as notification text.
    /// </summary>
    void OnInfoCompleted(APIResponse r)
    {
        if(r.IsResponseSuccess())
        {
            if(!_local.ActiveProfile.Saved)
            {
                SaveProfile(_local.ActiveProfile);
            }
            else
            {
                Introduce();
            }

            string s = r.Data as string;

            if(!string.IsNullOrEmpty(s))
            {
                foreach(string t in s.Split('\n'))
                {
                    _manager.Notification.Add(t, true);
                }
            }
        }
        else if(r.Error == "HTTP Error")
        {
            MessageManager.Instance.AddMessage("Connection to server failed!\nCheck your Internet connection, or try again later,\n\nFernhill Team", "Info", null, null);
        }
        else
        {
            _manager.Notification.Add(r.Error, true);
        }
    }

    public void OnProfileChange()
    {
        // ActivateSheet returns whether the switch was accepted, and only then is the camera
        // animation played. The animation's duration is passed in so the transition lasts as long
        // as the camera move.
        if(_manager.ActivateSheet(ProfileSheet, false, this.ProfileAnim.animationDuration))
        {
            ProfileAnim.PlayForward();
        }
    }

    public void OnOptions()
    {
        if(_manager.ActivateSheet(OptionsSheet, false, this.OptionsAnim.animationDuration))
        {
            OptionsAnim.PlayForward();
        }
    }

    public void OnShop()
    {
        if(_manager.ActivateSheet(ShopSheet, false, this.ShopAnim.animationDuration))
        {
            // The shop path is rewound to its start before playing, so it runs from the beginning
            // even after an earlier partial play.
            ShopAnim.Seek(0f);
            ShopAnim.PlayForward();
        }
    }
		
    public void OnGarage()
    {
        if(_manager.ActivateSheet(Garage, false, this.GarageAnim.animationDuration))
        {
            GarageAnim.PlayForward();
            // The snapshot is retaken as the garage opens, so changes made there show up as a
            // differing save string when this sheet fades in again.
            _saveState = _local.GetSaveForServer(_data); // important

			UnityCallSDK.U3dCallSDKGameProgress("Upgrade","","","","");
        }
    }

    public void OnDepot()
    {
        if(_manager.ActivateSheet(Depot, false, this.DepotAnim.animationDuration))
        {
            DepotAnim.PlayForward();
            // Same snapshot as for the garage, so depot purchases are detected on return.
            _saveState = _local.GetSaveForServer(_data); // important
        }
    }

    public void OnChallenge()
    {
        if(_manager.ActivateSheet(ChallengeSheet, false, this.ChallengeAnim.animationDuration))
        {
            ChallengeAnim.PlayForward();
        }
    }


    /// <summary>
    /// The guards run in order: online, vehicle selected, save uploaded if needed. Then a player
    /// with no fires yet sees the Controls sheet, and anyone else goes straight to the level
    /// loader.
    /// </summary>
    public void OnStartGame()
    {
		UnityCallSDK.U3dCallSDK("905");

        if(!_local.Online)
        {
            // Before the first introduce answer arrives, being offline is treated as still
            // connecting rather than as having no connection.
            if(!_introDone)
            {
                MessageManager.Instance.AddMessage("Connecting to server.\nPlease wait...", "Info", null, null);
            }
            else
            {
                MessageManager.Instance.AddMessage("You need internet connection to play!", "Info", null, null);
            }
            return;
        }

        if(_local.VehicleID < 0)
        {
            _manager.Notification.Add("Please select a vehicle!", true);
            return;
        }

        // The flag is raised before the request is sent, and no callback is given, so it stays set
        // whatever the server answers. It is cleared again only by OnFadeInStarted when the save
        // string changes.
        if(!_local.ServerSaved)
        {
            _local.ServerSaved = true;
            string save = _local.GetSaveForServer(_data);
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("save", save);
            // "ss" is a serial computed by LocalPlayer.GetSaveSerial from the save text, the
            // profile's save key and the API offset. It is sent alongside the save.
            dict.Add("ss", LocalPlayer.GetSaveSerial(save, _local.ActiveProfile.SaveKey, _api.Offset));
            dict.Add("id", _local.ActiveProfile.ID);
            _api.SendRequest("/putsave/", dict, null, null);
        }

        if(_local.Fires == 0)
        {
            _manager.ActivateSheet(Controls, true, 0f);
        }
        else
        {
            NGUITools.PlaySound(StartEngine, 0.5f);
            // The level name is assigned before the loading sheet is activated.
            Globals.NextLevelName = "IW_World";
            _manager.ActivateSheet(Loadlevel, false, 0f);
        }
    }

    public void OnExitGame()
    {
        if(_manager.ActivateSheet(ExitGame, false, 0f))
        {}
    }

    public void OnAchievements()
    {
    }

    /// <summary>
    /// Sends the profile identity, device ID and description, and the world ID. The platform is
    /// sent as 0. The answer is handled by IntroduceCallback.
    /// </summary>
    void Introduce()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("id", _local.ActiveProfile.ID);
        dict.Add("uniqueid", _local.ActiveProfile.UniqueId);
        dict.Add("device", _local.DeviceID);
        dict.Add("description", SSTools.GetDeviceDescription());
        dict.Add("worldid", Globals.WorldId);
        dict.Add("platform", 0);
        _api.ResetObmetro();
        _api.SendRequest("/introduce/", dict, IntroduceCallback);
    }

    void IntroduceCallback(APIResponse r)
    {
        // Set before the result is checked, so even a failed answer counts as the introduce having
        // finished.
        _introDone = true;
        if(r.IsResponseSuccess())
        {
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);

            LocalizationManager.muchMoney = true;
            _local.Fires = SSTools.GetDictInt("jobs", r.Dict);
            _local.FuelPrice = SSTools.GetDictFloat("fuelprice", r.Dict);
            _local.AdValue = SSTools.GetDictInt("advalue", r.Dict);
            _local.Token = SSTools.GetDictString("token", r.Dict);
            _local.ActiveProfile.StatSerial = SSTools.GetDictInt("statserial", r.Dict);
            _local.ActiveProfile.Secure = SSTools.GetDictBool("secure", r.Dict);
            _local.TimeOfDay = SSTools.GetDictFloat("timeofday", r.Dict);
            _local.DayLength = SSTools.GetDictInt("daylength", r.Dict);
            // Pairs the server's time of day with the local real time at which it arrived.
            _local.TimeStart = Time.realtimeSinceStartup;

            // If the server's save key differs from the profile's, the server save is fetched.
            // GetSaveCallback stores the returned key.
            if(SSTools.GetDictString("savekey", r.Dict) != _local.ActiveProfile.SaveKey)
            {
                CheckServerSaveGame();
            }
      

            bool update = false;
            // The server item list replaces the local one. Numbers arrive boxed as long, so they
            // are unboxed to long and then cast to int; unboxing straight to int would throw. The
            // result of UpdateActiveItems is kept to decide whether the garage needs resetting.
            if(r.Dict.Contains("items"))
            {
                _local.ClearItems();
                IList ilist = r.Dict["items"] as IList;
                foreach(object o in ilist)
                {
                    _local.AddItem((int)((long)o));
                }
                update = _data.UpdateActiveItems();
            }

            // Each vehicle entry is [id, fires, miles]. Listed vehicles are marked owned; vehicles
            // not in the list keep their previous Owned value. If the selected vehicle is not
            // listed, the first listed vehicle is selected, spawned and saved. For example,
            // selected 3 with list [[1,…],[5,…]] becomes 1. Otherwise, if the items changed, the
            // garage is reset and the game saved.
            if(r.Dict.Contains("vehicles"))
            {
                bool ownv = false;
                IList ilist = r.Dict["vehicles"] as IList;
                VehicleProperties firstv = null;
                foreach(object o in ilist)
                {
                    IList item = o as IList;
                    int id = (int)((long)item[0]);
                    int fires = (int)((long)item[1]);
                    int miles = (int)((long)item[2]);
                    VehicleProperties vehProp = _data.GetVehicle(id);
                    if(id == _local.VehicleID)
                    {
                        ownv = true;
                    }

                    vehProp.Owned = true;
                    vehProp.Fires = fires;
                    vehProp.Mileage = miles;

                    if(firstv == null)
                    {
                        firstv = vehProp;
                    }
                }

                if(!ownv && firstv != null)
                {
                    _local.VehicleID = firstv.ID;
                    Garage.SpawnVehicle(_local.VehicleID);
                    _local.Save(_data);
                }
                else if(update)
                {
                    Garage.ResetProperties();
                    _local.Save(_data);
                }
            }

            // Both purchase lists are cleared whether or not the key is present, so an answer
            // without "iap" or "freeiap" leaves them empty.
            _local.ClearIap();
            if(r.Dict.Contains("iap"))
            {
                IList ilist = r.Dict["iap"] as IList;
                foreach(object o in ilist)
                {
                    string iap = (string)o;
                    _local.AddIap(iap);
                }
            }

            _local.ClearFreeIap();
            if(r.Dict.Contains("freeiap"))
            {
                IList ilist = r.Dict["freeiap"] as IList;
                foreach(object o in ilist)
                {
                    string iap = (string)o;
                    _local.AddFreeIap(iap);
                }
            }


            if(r.Dict.Contains("info"))
            {
                string s = SSTools.GetDictString("info", r.Dict);
                if(!string.IsNullOrEmpty(s))
                {
                    foreach(string t in s.Split('\n'))
                    {
                        _manager.Notification.Add(t, true);
                    }
                }
            }

            // Only the presence of the "challenge" key matters; its value is not read.
            if(r.Dict.Contains("challenge"))
            {
                ChallengeTween.enabled = true;
            }

            // Pump slots 0, 1 and 2 are tracked across all vehicles. One owned pump in a slot, on
            // any vehicle, is enough to set that slot's achievement.
            bool yellow = false;
            bool red = false;
            bool blue = false;

            int ownvc = 0;
            int totalm = 0;
            AchievementManager.Instance.SetProgress("fires", _local.Fires);

            foreach(VehicleProperties v in _data.Vehicles)
            {
                if(v.Owned)
                {
                    ownvc++;
                }

                totalm += v.Mileage;

                foreach(PaintProperties p in v.Paints)
                {
                    // The colour achievement is set when a vehicle's custom paint is owned. The
                    // break ends only this vehicle's paint loop.
                    if(p.Owned && p == v.CustomPaint)
                    {
                        AchievementManager.Instance.SetProgress("color", true);
                        break;
                    }
                }

                for(int i = 0; i < v.Pumps.Length; i++)
                {
                    PumpProperties p = v.Pumps[i];
                    if(p.Owned && i == 0)
                    {
                        yellow = true;
                    }

                    if(p.Owned && i == 1)
                    {
                        red = true;
                    }

                    if(p.Owned && i == 2)
                    {
                        blue = true;
                    }
                }
            }

            if(yellow)
            {
                AchievementManager.Instance.SetProgress("hoses", true);
            }

            if(red)
            {
                AchievementManager.Instance.SetProgress("turbine", true);
            }

            if(blue)
            {
                AchievementManager.Instance.SetProgress("pressure", true);
            }

            if(totalm > 0)
            {
                // Integer division in thousands, for example 2500 total mileage gives progress 2.
                // Below 1000 it gives 0, and 0 total skips the call entirely.
                AchievementManager.Instance.SetProgress("distance", totalm / 1000);
            }

            AchievementManager.Instance.SetProgress("vehicles", ownvc);
            DepConf.SetProperties(_data.DepotMods);
            UpdateFunds();
            UpdateFuelUI(_data.GetVehicle(_local.VehicleID));
            UpdateWaterUI(_data.GetVehicle(_local.VehicleID));

            if(!_local.Rated)
            {
                // Offered once the player has at least 5 fires. The reward is AdValue scaled by
                // the bonus and rounded, for example 100 with bonus 0.25 gives 125. Declining also
                // sets Rated, so the prompt is not offered again.
                if(_local.Fires >= 5)
                {
                    Rate.Show(Mathf.RoundToInt((float)_local.AdValue * (1f + _local.Bonus)), OnRateOk, delegate()
                    {
                        _local.Rated = true;
                        _local.Save(_data);
                    });
                }
            }
        }
        else if(r.Error == "errNoAccess")
        {
            _manager.Notification.Add("Profile authentication failed, damaged local save!", true);
            // Clearing the ID to -1 and the unique ID makes SaveProfile send neither name, id nor
            // uniqueid. The server then creates a fresh profile, and its callback introduces it.
            _local.ActiveProfile.ID = -1;
            _local.ActiveProfile.UniqueId = null;
            _local.ActiveProfile.Name = null;
            SaveProfile(_local.ActiveProfile);
        }
        else if(r.Error == "errNoProfile")
        {
            _manager.Notification.Add("Profile does not exist!", true);
            _local.ActiveProfile.ID = -1;
            _local.ActiveProfile.UniqueId = null;
            _local.ActiveProfile.Name = null;
            SaveProfile(_local.ActiveProfile);
        }
        else if(r.Error == "errNoAccess")
        {
            _manager.Notification.Add("No access to this profile!", true);
            _local.ActiveProfile.ID = -1;
            _local.ActiveProfile.UniqueId = null;
            _local.ActiveProfile.Name = null;
            SaveProfile(_local.ActiveProfile);
        }
        else if(r.Error == "HTTP Error")
        {
            // A connection failure is shown as a modal message, not a notification, and the
            // profile is left unchanged.
            MessageManager.Instance.AddMessage("Connection to server failed!\nCheck your Internet connection, or try again later,\n\nFernhill Team", "Info", null, null);
        }
        else
        {
            _manager.Notification.Add("Unable to authenticate profile!", true);
        }
    }

    /// <summary>
    /// Builds the profile save request. uniqueid is sent only when present, and name and id only
    /// for a non-negative ID, so a cleared profile is registered as new.
    /// </summary>
    void SaveProfile(Profile pro)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        if(!string.IsNullOrEmpty(pro.UniqueId))
        {
            dict.Add("uniqueid", pro.UniqueId);
        }

        dict.Add("description", SSTools.GetDeviceDescription());
        dict.Add("device", _local.DeviceID);

        if(pro.ID >= 0)
        {
            dict.Add("name", pro.Name);
            dict.Add("id", pro.ID);
        }
        _api.SendRequest("/save/", dict, SaveProfileCallback);
    }

    /// <summary>
    /// On success or any of the three named errors, the profile takes the identity returned by the
    /// server and is marked saved and stored; only success also stores the save key. Every outcome,
    /// including unknown errors, ends in Introduce.
    /// </summary>
    void SaveProfileCallback(APIResponse r)
    {
        if(r.IsResponseSuccess())
        {
            _local.ActiveProfile.Saved = true;
            _local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
            _local.ActiveProfile.Name = r.Dict["name"] as string;
            _local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
            _local.ActiveProfile.SaveKey = SSTools.GetDictString("savekey", r.Dict);
            _local.Save(_data);
            _manager.Notification.Add(LocalizationManager.instance.localizationMap["Saved"], false);
        }
        else if(r.Error == "errNameNotAvailable")
        {
            _manager.Notification.Add("Sorry '" + _local.ActiveProfile.Name + "' is taken!", false);
            _local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
            _local.ActiveProfile.Name = r.Dict["name"] as string;
            _local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
            _local.ActiveProfile.Saved = true;
            _local.Save(_data);
        }
        else if(r.Error == "errNoAccess")
        {
            _manager.Notification.Add("Profile not available!", true);
            _local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
            _local.ActiveProfile.Name = r.Dict["name"] as string;
            _local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
            _local.ActiveProfile.Saved = true;
            _local.Save(_data);
        }
        else if(r.Error == "errNoPassword")
        {
            _manager.Notification.Add("Enter password for profile!", true);
            _local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
            _local.ActiveProfile.Name = r.Dict["name"] as string;
            _local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
            _local.ActiveProfile.Saved = true;
            _local.Save(_data);
        }
        else
        {
            _manager.Notification.Add(r.Error, true);
        }

        Introduce();
    }

    /// <summary>
    /// Asks the server for the profile's save, sending the local save key.
    /// </summary>
    void CheckServerSaveGame()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("id", _local.ActiveProfile.ID);
        dict.Add("device", _local.DeviceID);
        dict.Add("savekey", _local.ActiveProfile.SaveKey);

        _api.SendRequest("/getsave/", dict, GetSaveCallback);
    }

    /// <summary>
    /// The new save key is stored even when the answer carries no save. A non-empty save is applied
    /// through LoadServerSave with the API offset. On success it is saved locally and the selected
    /// vehicle respawned, since the load may change it.
    /// </summary>
    void GetSaveCallback(APIResponse r)
    {
        if(r.IsResponseSuccess())
        {
            _local.ActiveProfile.SaveKey = SSTools.GetDictString("savekey", r.Dict);
            int flags = SSTools.GetDictInt("flags", r.Dict);
            if(r.Dict.Contains("save") && !string.IsNullOrEmpty(r.Dict["save"] as string))
            {
                if(_local.LoadServerSave(r.Dict, _data, _api.Offset))
                {
                    _local.Save(_data);
                    _manager.Notification.Add("Server save game loaded!", false);
                    Garage.SpawnVehicle(_local.VehicleID);
                }
                else
                {
                    _manager.Notification.Add("Unable to load server save game!", false);
                }
            }
        }
        else if(r.Error == "errNoAccess")
        {
            _manager.Notification.Add("Unable to access server save game", true);
        }
    }

    /// <summary>
    /// The fuel percentage is rounded and capped at 100. Colour bands: 50 and up green, 30–49
    /// yellow, 15–29 orange, below red. For example, 18 of 40 gives 45, which is yellow. The fill
    /// uses the unrounded ratio.
    /// </summary>
    void UpdateFuelUI(VehicleProperties vp)
    {
        if(vp == null)
        {
            return;
        }

        int p = Mathf.RoundToInt(vp.Fuel * 100f / vp.GetTankCapacity());
        if(p > 100)
        {
            p = 100;
        }

        FuelLevel.text = p.ToString() + "%";
        if(p >= 50)
        {
            FuelLevel.color = SSTools.darkgreen;
            FuelFace.color = SSTools.darkgreen;
        }
        else if(p >= 30)
        {
            FuelLevel.color = Color.yellow;
            FuelFace.color = Color.yellow;
        }
        else if(p >= 15)
        {
            FuelLevel.color = SSTools.orange;
            FuelFace.color = SSTools.orange;
        }
        else
        {
            FuelLevel.color = Color.red;
            FuelFace.color = Color.red;
        }

        FuelFace.fillAmount = vp.Fuel / vp.GetTankCapacity();
    }

    public void OnBuyFuel()
    {
        VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
        // The dialog gets the tank capacity, current fuel, price, ad reward and rewarded-video
        // readiness, plus callbacks for buying, watching an ad, and cancelling.
        BuyFuel.Show(vp.GetTankCapacity(), vp.Fuel, _local.FuelPrice, Mathf.RoundToInt((float)_local.AdValue * (1f + _local.Bonus)), _local.Ads.IsRewardedVideoReady(), OnBuyFuelCallback, OnAdFuelCallback, OnCancelFuelCallback);
    }

    /// <summary>
    /// funds is true for a paid purchase and false for the ad reward. The server answer is handled
    /// by OnBuyFuelComplete.
    /// </summary>
    void DoBuyFuel(bool funds, int amount)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("id", _local.ActiveProfile.ID);
        dict.Add("vehicleid", _local.VehicleID);
        dict.Add("funds", funds);
        dict.Add("amount", amount);
        _api.SendRequest("/buyfuel/", dict, OnBuyFuelComplete);
    }

    void OnBuyFuelCallback(object args)
    {
        DoBuyFuel(true, (int)args);
    }

    void OnAdFuelCallback(object args)
    {
        // The request is sent only from the video's completion callback, so nothing is requested
        // unless that callback runs.
        _local.Ads.ShowRewardedVideo(delegate()
        {
            DoBuyFuel(false, (int)args);
        });
    }

    void OnCancelFuelCallback()
    {}

    void OnBuyFuelComplete(APIResponse r)
    {
        if(r.IsResponseSuccess())
        {
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            int amount = SSTools.GetDictInt("amount", r.Dict);
            VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
            // The server amount is in thousandths, so 2500 adds 2.5 fuel. The local value is not
            // capped here; the gauge caps only its displayed percentage.
            vp.Fuel += amount / 1000f;
            _manager.Notification.Add(LocalizationManager.instance.localizationMap["Fuel added!"], true);
            UpdateFuelUI(vp);
            UpdateFunds();
            _local.Save(_data);
        }
        else if(r.Error == "errNoProfile" || r.Error == "errNoProfileLoaded")
        {
            _manager.Notification.Add("Profile error, please restart the game!", true);
        }
        else if(r.Error == "errNoFunds")
        {
            _manager.Notification.Add(LocalizationManager.instance.localizationMap["Not enough money!"], true);
        }
        else
        {
            _manager.Notification.Add(r.Error, true);
        }
    }

    public void OnBuyWater()
    {
		UnityCallSDK.U3dCallSDKGameProgress("Water",null,null,null,null);
        VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
        BuyWater.Show(vp, _local.SuppressantPrice, Mathf.RoundToInt((float)_local.AdValue * (1f + _local.Bonus)), _local.Ads.IsRewardedVideoReady(), OnBuyWaterCallback, OnAdWaterCallback, OnCancelWaterCallback);
    }

    /// <summary>
    /// Same request as for fuel, but sent to the suppressant endpoint; "amount" carries the
    /// suppressant quantity.
    /// </summary>
    void DoBuyWater(bool funds, int suppressant)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("id", _local.ActiveProfile.ID);
        dict.Add("vehicleid", _local.VehicleID);
        dict.Add("funds", funds);
        dict.Add("amount", suppressant);
        _api.SendRequest("/buysuppressant/", dict, OnBuyWaterComplete);
    }

    void OnBuyWaterCallback(object args)
    {
        DoBuyWater(true, (int)args);
    }

    void OnAdWaterCallback(object args)
    {
        _local.Ads.ShowRewardedVideo(delegate()
        {
            DoBuyWater(false, (int)args);
        });
    }

    void OnCancelWaterCallback()
    {}

    void OnBuyWaterComplete(APIResponse r)
    {
        if(r.IsResponseSuccess())
        {
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            int amount = SSTools.GetDictInt("amount", r.Dict);
            VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
            // Suppressant is a fraction of the water on board. It is turned into a volume, the
            // bought amount in thousandths is added, the tank is filled to capacity and the
            // fraction recomputed. For example, capacity 10, water 4, fraction 0.5 gives 2; adding
            // 3000 gives 5, then fraction 0.5 with water 10.
            float w = vp.Suppressant * vp.Water;
            w += amount / 1000f;
            vp.Suppressant = w / vp.WaterCapacity;
            vp.Water = vp.WaterCapacity;
            _manager.Notification.Add(LocalizationManager.instance.localizationMap["Suppressant added!"], true);
            if(w != 0f)
            {
                // w here is the whole suppressant volume after the purchase. Progress is added
                // only when it is non-zero.
                AchievementManager.Instance.AddProgress("suppressant", w);
            }
            if(vp.Suppressant == 1f)
            {
                AchievementManager.Instance.SetProgress("all_suppressant", true);
            }
            UpdateWaterUI(vp);
            UpdateFunds();
            _local.Save(_data);
        }
        else if(r.Error == "errNoProfile" || r.Error == "errNoProfileLoaded")
        {
            _manager.Notification.Add("Profile error, please restart the game!", true);
        }
        else if(r.Error == "errNoFunds")
        {
            _manager.Notification.Add(LocalizationManager.instance.localizationMap["Not enough money!"], true);
        }
        else
        {
            _manager.Notification.Add(r.Error, true);
        }
    }

    /// <summary>
    /// Same percentage, capping and colour bands as the fuel gauge, using the water level against
    /// WaterCapacity.
    /// </summary>
    void UpdateWaterUI(VehicleProperties vp)
    {
        if(vp == null)
        {
            return;
        }

        int p = Mathf.RoundToInt(vp.Water * 100f / vp.WaterCapacity);
        if(p > 100)
        {
            p = 100;
        }

        WaterLevel.text = p.ToString() + "%";
        if(p >= 50)
        {
            WaterLevel.color = SSTools.darkgreen;
            WaterFace.color = SSTools.darkgreen;
        }
        else if(p >= 30)
        {
            WaterLevel.color = Color.yellow;
            WaterFace.color = Color.yellow;
        }
        else if(p >= 15)
        {
            WaterLevel.color = SSTools.orange;
            WaterFace.color = SSTools.orange;
        }
        else
        {
            WaterLevel.color = Color.red;
            WaterFace.color = Color.red;
        }

        WaterFace.fillAmount = vp.Water / vp.WaterCapacity;
    }

    /// <summary>
    /// Sends the token received in the introduce answer. Success adds the server's new funds. Both
    /// success and "errRated" mark the player rated, so the rating prompt stops appearing.
    /// </summary>
    void OnRateOk()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("id", _local.ActiveProfile.ID);
        dict.Add("token", _local.Token);
        _api.SendRequest("/rate/", dict, delegate(APIResponse r)
        {
            if(r.IsResponseSuccess())
            {
                _local.Funds = SSTools.GetDictInt("funds", r.Dict);
                UpdateFunds();
                _local.Rated = true;
                _local.Save(_data);
            }
            else if(r.Error == "errRated")
            {
                _local.Rated = true;
                _local.Save(_data);
            }
            else
            {
                _manager.Notification.Add(r.Error, true);
            }
        });
    }

    public void OnFacebook()
    {
    }

    public void OnBonus()
    {
        // Unlike the menu buttons, no camera animation is played; 2 seconds is passed as the
        // duration.
        _manager.ActivateSheet(BonusSheet, true, 2f);
    }

    /// <summary>
    /// Extends the base funds refresh with the money, fire count and selected vehicle's name in
    /// upper case.
    /// </summary>
    public override void UpdateFunds()
    {
        base.UpdateFunds();
        TMP_Funds.text = "$" + _local.Funds.ToString();
        TMP_Fires.text = "FIRES:"+_local.Fires.ToString();
        // No name while no vehicle is selected (a negative ID).
        VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
        TMP_Vehicle.text = vp ? vp.Name.ToUpper() : string.Empty;
    }
}
