/*
 * Drives the menu scene. It finds or creates the shared game-data object and loads the local save
 * on the first visit. It gives every MenuSheet under Sheets the same API, player and data objects,
 * then shows the welcome sheet a few frames later through MenuSheetManager. Each frame it sends
 * Escape to the active sheet and, while online, forwards one pending purchase and one pending
 * refund to the server, whose replies update items, vehicles, IAP list and funds before saving.
 * Timers drive the stats upload and rewarded-ad offers, and MessageManager queues modal messages,
 * pausing time while one shows.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections;
using System.Collections.Generic;

public class MenuGameManager : MonoBehaviour {

   #region external
   public GameObject GameDataPrefab;
   public MenuSheetManager SheetManager;
   public GameObject Sheets;
   public WelcomeSheet WelcomeSheet;
    public GarageSheet GarageSheet;
   public Light MainLight;
   public NumberDisplay AmountDisplay;
   public NumberDisplay FundsDisplay;
   public OfferUI Offer;
   public AddFundsUI AddFunds;
   public UIButton[] OfferBtns;
   public AudioSource MenuAudio;
   public AudioSource RadioChatter;
   public UIWidget UIBase;
   #endregion

   #region statics

   /// <summary>
   /// Set in Awake, so other scripts can reach it from their Start methods.
   /// </summary>
   static private MenuGameManager __instance = null;

   static public MenuGameManager Instance { get { return __instance; } }

   #endregion

   #region privates

   /// <summary>
   /// Both timers are cancelled and cleared in OnDestroy.
   /// </summary>
   private vp_Timer _syncStatsTimer = null;
   private vp_Timer _offerTimer = null;
   private MenuSheet _firstSheet = null;
   private bool _initialized = false;
   /// <summary>
   /// -1 means not yet set; the first Update sets it five frames ahead of the current frame.
   /// </summary>
   private int _initFrame = -1;
   private APIManager _api = null;
   private GameDataProperties _data = null;
   private LocalPlayer _local = null;
   /// <summary>
   /// Hidden and cleared after a successful offer reply.
   /// </summary>
   private UIButton _currentOffer = null;
   #endregion

   #region publics


   void Awake()
   {
      // Looked up by name so an existing game-data object is reused; only when none exists is the
      // prefab instantiated and given that name, so later lookups find it.
      GameObject go = GameObject.Find("_GameData_");

      if (go == null)
      {
         go = GameObject.Instantiate<GameObject>(GameDataPrefab);
         go.name = "_GameData_";
      }
      
      _data = go.GetComponent<GameDataProperties>();

      // Divides the long side by the short side, so portrait and landscape are treated alike:
      // 1024x768 gives 1.33, under 1.5, so the field of view becomes 75, while 1920x1080 gives
      // 1.78 and keeps the camera's value.
      if (Screen.width > Screen.height)
      {
         if ((float)Screen.width / (float)Screen.height < 1.5f)
            Camera.main.fieldOfView = 75;
      }
      else
      {
         if ((float)Screen.height / (float)Screen.width < 1.5f)
            Camera.main.fieldOfView = 75;
      }

      __instance = this;
   }

   // Use this for initialization
   void Start()
   {

		UnityCallSDK.U3dCallSDK("101");
		UnityCallSDK.U3dCallSDK("904");
	   bool newloaded = false;
      _local = LocalPlayer.Instance();
      _api = APIManager.Instance;

      // Passing true also returns sheets on inactive objects, so hidden sheets are initialized
      // too.
      MenuSheet [] sheets = Sheets.GetComponentsInChildren<MenuSheet>(true);

      // SaveGameLoaded lives on the LocalPlayer, so loading and default setup run only on the
      // first entry into the menu; newloaded marks that entry, which then skips the video ad and
      // the stats upload.
      if (!_local.SaveGameLoaded)
      {
         //init
         if (!_local.Load(_data))            
         {
            // With no save, quality is picked from available memory and the starting vehicle is
            // marked owned, so a fresh player has a usable vehicle.
            Debug.Log("Unable to load saved data!");
            if (Globals.IsLowMemory())
            {
               _local.GameQuality = Quality.eLow;
               _local.Traffic = false;
               QualitySettings.SetQualityLevel(0, true);
            }
            else
               QualitySettings.SetQualityLevel(1, true);
               
            VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
            if (vp != null)
               vp.Owned = true;
         }
         newloaded = true;
         _local.SaveGameLoaded = true;
      }

      NGUITools.soundVolume = 1f;
      _local.RealGameplay = true;
      GetComponent<TweenVolume>().to = _local.MusicVolume;
      foreach (MenuSheet sheet in sheets)
      {
         sheet.Initialize(SheetManager, _api, _local, _data);
      }
      // Only stored here; Update activates it with a black transition a few frames later.
      _firstSheet = WelcomeSheet;
      GarageSheet.SpawnVehicle(_local.VehicleID);

      // Ads and stats sync run only when returning to the menu, not on the entry that loaded the
      // save.
      if (!newloaded && _local.IsAds())
      {
         
         if (_local.Ads.IsVideoReady())
            _local.Ads.ShowVideo(null);
      }
      
      if (!newloaded)
         _syncStatsTimer = vp_Timer.In(1, new vp_Timer.Callback(SyncronizeStats));

      // The first offer fires 5 to 10 seconds after start; OnOfferReceived schedules later ones 50
      // to 120 seconds apart.
      _offerTimer = vp_Timer.In(UnityEngine.Random.Range(5f, 10f), new vp_Timer.Callback(OnOfferTimer));
   }

   // Update is called once per frame
   void Update()
   {
      if (_initFrame == -1)
         _initFrame = Time.frameCount + 5;//to avoid nguitools crash

      // _initialized makes this run once; the equality test needs Update to run on exactly that
      // frame.
      if (!_initialized && _initFrame == Time.frameCount)
      {
         _initialized = true;
         SheetManager.ActivateSheet(_firstSheet, true);
      }

      if (Input.GetKeyDown(KeyCode.Escape))
      {
         // Escape does nothing on the welcome sheet; elsewhere it goes back only when the active
         // sheet is an SSMenuSheet with a previous sheet.
         if (SheetManager.ActiveSheet == WelcomeSheet)
         {
            return;
         }
            
         SSMenuSheet sheet = SheetManager.ActiveSheet as SSMenuSheet;
         if (sheet && sheet.PrevSheet != null)
            sheet.OnPrevButton();
            

      }

      if (Input.GetKeyDown(KeyCode.L)){
	      GarageSheet.VIM.GetComponent<AlarmBeacons>().Activate(true);
	      
      }

      // At most one purchase and one refund are handled per frame; the purchase is removed and
      // saved before sending, so later frames do not pick it up again.
      if (_local.Online)
      {
         string iapid = _local.GetPurchase();
         if (iapid != null)
         {
            Debug.Log(iapid);
            _local.RemovePurchase(iapid);
            _local.Save(_data);
            // The IAP id is sent as both the id and the receipt.
            SendIAPServer(iapid, iapid);
         }

         string iaprestid = _local.GetRefund();
         if (iaprestid != null)
         {
            MessageManager.Instance.AddMessage("'' has been refunded!", "Info");
            // Locks the refunded IAP locally before the server answers; the refund id is passed as
            // the request's extra argument.
            _data.LockLocalIap(iaprestid, _local);
            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("id", _local.ActiveProfile.ID);
            d.Add("iapid", iaprestid);
            _api.SendRequest("/refundiap/", d, new APIManager._ResponseCallback(OnIAPRefundedCompleted), iaprestid);
         }
      }


      // Keeps radio chatter at half the menu music volume, e.g. 0.8 gives 0.4.
      if (RadioChatter != null && MenuAudio != null)
          RadioChatter.volume = MenuAudio.volume / 2f;
   }

   /// <summary>
   /// Unlocks the IAP locally before the server confirms, and sends store as 0; the reply goes to
   /// OnIAPServerCompleted.
   /// </summary>
   void SendIAPServer(string id, string receipt)
   {
      _data.UnlockLocalIap(id, _local);
      Dictionary<string, object> d = new Dictionary<string, object>();
      d.Add("id", _local.ActiveProfile.ID);

      d.Add("iapid", id);

      d.Add("store", 0);
      d.Add("receipt", receipt);
      _api.SendRequest("/iap/", d, new APIManager._ResponseCallback(OnIAPServerCompleted));
   }

   #region server responses

   /// <summary>
   /// Rebuilds inventory from the refund reply: items are replaced, listed vehicles marked owned
   /// with their fires and mileage, and the IAP list replaced; on failure the error goes to the
   /// notification bar.
   /// </summary>
   void OnIAPRefundedCompleted(APIResponse r)
   {

      if (r.IsResponseSuccess())
      {
         SSMenuSheet sheet = SheetManager.ActiveSheet as SSMenuSheet;
         bool reset = false;
         if (r.Dict.Contains("items"))
         {
            _local.ClearItems();

            IList items = r.Dict["items"] as IList;
            // List elements are cast from long, the type parsed JSON numbers arrive as, down to
            // int.
            foreach(long p in items)
            {
               int itemID = (int)p;
               _local.AddItem(itemID);
            }

            // reset records whether active items changed, and the garage vehicle is reset with it
            // only when the current vehicle is kept.
            reset = _data.UpdateActiveItems();


         }

         if (r.Dict.Contains("vehicles"))
         {
            bool top = false;

            IList parts = r.Dict["vehicles"] as IList;
            VehicleProperties first = null;
            foreach (IList part in parts)
            {

               // Each entry is [id, fires, mileage]; e.g. [12, 3, 4500] marks vehicle 12 owned
               // with Fires 3 and Mileage 4500.
               int vehicleID = (int)((long)part[0]);
               int f = (int)((long)part[1]);
               int m = (int)((long)part[2]);
               VehicleProperties vp = _data.GetVehicle(vehicleID);
               if (vehicleID == _local.VehicleID)
                  top = true;
               vp.Owned = true;
               vp.Fires = f;
               vp.Mileage = m;

               if (first == null)
                  first = vp;

            }

            // If the current vehicle is not listed, the first listed one becomes current and is
            // spawned; an empty list changes nothing.
            if (!top && first != null)
            {
               _local.VehicleID = first.ID;
               GarageSheet.SpawnVehicle(_local.VehicleID);
            }
            else
            {
               if(reset)
                  GarageSheet.ResetProperties();
            }
         }

         // Cleared even when the reply has no iap key, which leaves the list empty.
         _local.ClearIap();

         if (r.Dict.Contains("iap"))
         {
            IList parts =  r.Dict["iap"] as IList;

            foreach (string iapid in parts)
            {
               _local.AddIap(iapid);
            }
         }



         // Unity's object test is false when the cast failed or no sheet is active.
         if (sheet)
            sheet.OnBuyIAPCompleted(r);
      }
      else
      {
         SheetManager.Notification.Add(r.Error, true);
      }

   }

   /// <summary>
   /// On success adds the IAP id, replaces local funds with the server's total, adds items, marks
   /// vehicles owned, thanks the player and refreshes the active SSMenuSheet; on failure a message
   /// is chosen by error code.
   /// </summary>
   void OnIAPServerCompleted(APIResponse r)
   {
      if (r.IsResponseSuccess())
      {

         Product product = r.Context as Product;

         string iapid = SSTools.GetDictString("iapid", r.Dict);
         

         _local.AddIap(iapid);
         _local.Funds = SSTools.GetDictInt("funds", r.Dict);
         _local.Save(_data);
		if(!_local.IsFreeIap(iapid))
		{
		}
         SSMenuSheet sheet = SheetManager.ActiveSheet as SSMenuSheet;
         if (r.Dict.Contains("items"))
         {
            IList items = r.Dict["items"] as IList;
            foreach(long p in items)
            {
               int itemID = (int)p;
               _local.AddItem(itemID);
            }
         }

         if (r.Dict.Contains("vehicles"))
         {
            IList parts = r.Dict["vehicles"] as IList;

            foreach (IList part in parts)
            {
               int v = (int)((long)part[0]);
               VehicleProperties vp = _data.GetVehicle(v);
               if (vp != null)
                  vp.Owned = true;
            }
         }

         // The message is looked up by its English text as the localization key.
         SheetManager.Notification.Add(LocalizationManager.instance.localizationMap["Thank you! Purchase Successful!"], true);

         if (sheet)
         {
            sheet.UpdateFunds();
            sheet.OnBuyIAPCompleted(r);
         }

      }
      else
      {
		  if(r.Error == "errIAPReceipt"){

			}
		  else if(r.Error == "errFreeIAP")
		  {
	            MessageManager.Instance.AddMessage("Sorry, this free product promotion has ended.\n\nObtelorSoft Team");
				// The free-IAP promotion state is cleared locally after the server rejects it.
				_local.ClearFreeIap();
		  }
		  else{

	            MessageManager.Instance.AddMessage("Sorry, there has been a problem to receive your purchase. Make sure you are connected to Internet & restart the game! For more info please write to support@gamestudio.example\n\nObtelorSoft Team");
		  }
      }
   }

   /// <summary>
   /// Uploads one queued stats batch per call; it stops when the profile has no unique id, the
   /// player is offline or nothing is queued, and only a successful reply schedules the next call
   /// one second later.
   /// </summary>
   void SyncronizeStats()
   {
      Profile pro = _local.ActiveProfile;
      
      if (string.IsNullOrEmpty(pro.UniqueId))
         return;
      if (!_local.Online) return;

      Stats s = pro.GetNextStats();
      if (s != null)
      {
         Dictionary<string, object> d = new Dictionary<string, object>();
         d.Add("id", pro.ID);
         d.Add("serial", pro.StatSerial);
         d.Add("stats", s.StatDict);

         // Until the server confirms a save, the full local save is attached with a serial built
         // from it, the profile's save key and the API's Offset.
         if (!_local.ServerSaved)
         {
            string localSave = _local.GetSaveForServer(_data);
            d.Add("save", localSave);
            d.Add("ss", LocalPlayer.GetSaveSerial(localSave, _local.ActiveProfile.SaveKey, _api.Offset));
         }

         // The lambda captures pro and s, so the callback removes exactly the batch that was sent.
         _api.SendRequest("/stats/", d, new APIManager._ResponseCallback((APIResponse r) => { SyncStatsCallback(r, pro, s); }));
      }
   }

   /// <summary>
   /// Every outcome removes the sent batch and saves, so a rejected batch is dropped rather than
   /// retried; errSerial and errNoVehicle also mark the save as stored on the server.
   /// </summary>
   void SyncStatsCallback(APIResponse r, Profile pro, Stats s)
   {

      if (r.IsResponseSuccess())
      {
         pro.StatSerial = SSTools.GetDictInt("serial", r.Dict);

         pro.RemoveStats(s);

         _local.ServerSaved = true;

         _local.Save(_data);

         //next stats;
         _syncStatsTimer = vp_Timer.In(1, new vp_Timer.Callback(SyncronizeStats));
      }
      else if (r.Error == "errSerial" || r.Error == "errNoVehicle")
      {
         _local.ServerSaved = true;
         pro.RemoveStats(s);
         _local.Save(_data);
      }
      else
      {
         //api problem just skip
         pro.RemoveStats(s);
         _local.Save(_data);
      }
   }

   #endregion

   #region offer

   public void OnOfferBtn()
   {
      Tag tag = UIButton.current.GetComponent<Tag>();
      // The offer type comes from the Tag on the pressed button; the reward is AdValue scaled by
      // Bonus, e.g. 100 with Bonus 0.25 shows 125.
      Offer.Show(tag.IntValue, Mathf.RoundToInt(_local.AdValue * (1.0f + _local.Bonus)), new SSTools.CallbackArg(OnOfferOk), OnOfferCancel);
   }

   // The add-funds dialog asks the SDK for its coin packs and its ad, and only once a buy callback is given:
   // the SDK's answer queues the pack (UnityCallSDK.SDKCallU3D), or ends the ad with the funds offer.
   public void OnAddFundsBtn()
   {
      AddFunds.Show(Mathf.RoundToInt(_local.AdValue * (1.0f + _local.Bonus)), _local.Ads.IsRewardedVideoReady(), delegate { }, delegate { OnOfferAdCompleted(1); }, OnOfferCancel);
   }

   /// <summary>
   /// args is the boxed offer type; the offer timer is cancelled, and the server is asked only
   /// after the rewarded video completes.
   /// </summary>
   void OnOfferOk(object args)
   {
      int type = (int)args;

      if (_offerTimer != null)
         _offerTimer.Cancel();

      _local.Ads.ShowRewardedVideo(delegate { OnOfferAdCompleted(type); });

   }
   /// <summary>
   /// The server decides the reward; its reply goes to OnOfferReceived.
   /// </summary>
   void OnOfferAdCompleted(int type)
   {
      

      Dictionary<string, object> d = new Dictionary<string, object>();
      d.Add("id", _local.ActiveProfile.ID);
      d.Add("type", type);
      _api.SendRequest("/offer/", d, new APIManager._ResponseCallback(OnOfferReceived));
   }

   /// <summary>
   /// Type 3 also washes the garage vehicle and records the washed achievement; the sheet's funds
   /// refresh only when the total changed, then the offer button is hidden and the next offer
   /// scheduled.
   /// </summary>
   void OnOfferReceived(APIResponse r)
   {
      if (r.IsResponseSuccess())
      {
         int funds = SSTools.GetDictInt("funds", r.Dict);
         int type = SSTools.GetDictInt("type", r.Dict);
         if (type == 3)
         {
            GarageSheet.WashVehicle();
            AchievementManager.Instance.SetProgress("washed", true);
         }
         
         if (funds != _local.Funds)
         {
            _local.Funds = funds;
            SSMenuSheet sheet = SheetManager.ActiveSheet as SSMenuSheet;
            if (sheet)
            {
               sheet.UpdateFunds();
            }
         }

         _local.Save(_data);
         if (_currentOffer != null)
            _currentOffer.gameObject.SetActive(false);
         _currentOffer = null;
         _offerTimer = vp_Timer.In(UnityEngine.Random.Range(50f, 120f), new vp_Timer.Callback(OnOfferTimer));
      }
   }

   void OnOfferCancel()
   {
   }

   void OnOfferTimer()
   {
   }
   #endregion



   /// <summary>
   /// Cancels both timers so their callbacks do not run after the manager is gone.
   /// </summary>
   void OnDestroy()
   {
      SheetManager.Notification.CancelActiveMessage(true);
      if (_syncStatsTimer != null)
      {
         _syncStatsTimer.Cancel();
         _syncStatsTimer = null;
      }
      if(_offerTimer != null)
      {
         _offerTimer.Cancel();
         _offerTimer = null; 
      }


   }

   void OnApplicationPause(bool pauseState)
   {
      // _local is still null if the app pauses before Start has run.
      if (_local != null){
	      _local.Ads.OnPause(pauseState);
      }
   }

   #endregion
}

/// <summary>
/// Queues modal messages and shows them one at a time through Message, keeping Time.timeScale at 0
/// while one is open.
/// </summary>
public class MessageManager : MonoBehaviour
{

   public MessageUI Message;

   private class MessageData
   {
      public string title;
      public string message;
      public string oktext;
      public SSTools.Callback callback;
   }

   static private MessageManager __instance = null;

   static public MessageManager Instance
   {
      get { return MessageManager.__instance; }
   }

   private List<MessageData> _messages = new List<MessageData>();

   void Awake()
   {
      __instance = this;
   }
   public void AddMessage(string message, string title = "Info", SSTools.Callback callback = null, string oktext = null)
   {
      // A message equal to the head of the queue is dropped; the head is the next waiting message,
      // since the one on screen was already removed.
      if (_messages.Count > 0 && _messages[0].message == message)
         return;
      MessageData md = new MessageData();
      md.message = message;
      md.title = title;
      md.callback = callback;
      md.oktext = oktext;
      _messages.Add(md);

      UpdateMessages();
   }

   /// <summary>
   /// Given to MessageUI as its closed callback, so each dismissal shows the next message; while
   /// the dialog is open, new entries just wait.
   /// </summary>
   void UpdateMessages()
   {
      if (_messages.Count == 0)
      {
         Time.timeScale = 1f;
         //all done
         return;
      }
      
      if (!Message.isActiveAndEnabled)
      {
         Time.timeScale = 0f;
         Message.Show(_messages[0].title, _messages[0].message, _messages[0].callback, UpdateMessages, _messages[0].oktext);
         // Removed once shown, so the list holds only waiting messages.
         _messages.RemoveAt(0);
      }
   }

   void OnDestroy()
   {
      _messages.Clear();
      __instance = null;
   }
}
