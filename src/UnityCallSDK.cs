/*
 * Bridges the game and a native Android plugin class for ads, analytics and purchase rewards.
 * Outgoing calls go through static helpers that lazily create one shared AndroidJavaClass and pass
 * an ADsID code plus a few strings. Most ad methods first ask the plugin for a state string and
 * show the ad only on "1" or "3". Replies enter through two methods: ThreadGetState turns JSON
 * into Data and runs the callback stored for its id in listEvent, while SDKCallU3D switches on a
 * "code|data" string to hide the mask, restore Time.timeScale and run stored Actions. Update
 * drives the banner interval, the interstitial countdown and TimerScheduler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class UnityCallSDK : MonoBehaviour
{
    public int mapId;
    public int levelId;
    /// <summary>
    /// Update counts this down with unscaledDeltaTime, so it keeps running while Time.timeScale is
    /// 0. timeDone turns true on the frame it reaches zero or below, and nothing in this class
    /// clears it.
    /// </summary>
    public static float timer;
    public static bool timeDone;

    /// <summary>
    /// Set in Awake. U3dCallSDK reads it outside its try block when given the Loading code, so that
    /// call needs Awake to have run.
    /// </summary>
    public static UnityCallSDK Instance;
    public delegate void GetStateFunc (Data _message);
    public float hitNumber;
    public int currentSceneIndex;
    [HideInInspector]
    public bool loadingDoing;

    static AndroidJavaClass U3dPlugin;
    private const string SDK_JAVA_CLASS = "com.obritra.sdk.U3dPlugin";

    [HideInInspector]
    public readonly bool isADsOpen = true;

    public string stageId;
    public string selectingDifficulty;

    public bool isPaush;

    /// <summary>
    /// Seconds left for the StartTime worker thread, which decrements it once per second until it
    /// reaches 0; eightNumber plays the same role for StartTimeEight. Both are written from those
    /// worker threads.
    /// </summary>
    public int num;
    public bool isStartTime;
    public int eightNumber;
    public bool isStartTimeEight;
    public bool isOnceAdsEight = true;

    /// <summary>
    /// TimeManager queries the banner once realtime passes lastInterval + updateInterval.
    /// updateInterval starts at 0, so the first check after the gate opens fires at once; Banner
    /// then sets it from the reply.
    /// </summary>
    public float lastInterval = 0.0f;
    private float updateInterval;
    public int soundState = -1;
    public int musicState = -1;
    private Action _closeUI;
    public int index = -1;

    public bool isOffOrOn;
    public bool isInitSucced;
    public bool startProtection;
    private float updateTime = 30;
    public Action InitAndroidAction;
    public Action KaiPingAction;

    [HideInInspector]
    public bool isLoading;

    /// <summary>
    /// 默认没有广告
    /// </summary>
    int bannerState = -1;
    /// <summary>
    /// Set by CloseBanner and not cleared in this class, so once it is true OpenBanner stops
    /// querying.
    /// </summary>
    public bool opened = false;

    /// <summary>
    /// 广告关闭间隔时间
    /// </summary>
    private float closedUpdateTime = 0;

    /// <summary>
    /// 是否开启banner广告
    /// </summary>
    public bool OpenBannerNow;

    /// <summary>
    /// Holds one pending callback per query id. A new query for an id replaces the old callback,
    /// and ThreadGetState removes the entry after running it.
    /// </summary>
    private static Dictionary<string, GetStateFunc> listEvent = new Dictionary<string, GetStateFunc>();
    private static Dictionary<string, int> cp;
    public bool isStart = false;
    Data dataMessage;

    /// <summary>
    /// Interstitial countdown: fiftyTime grows while startTime is false, and at waiteTime seconds
    /// StartFifty queries the ad. startTime starts true, so the count waits until a "106" or "113"
    /// reply, or Fifty's no-ad branch, sets it to false.
    /// </summary>
    public float fiftyTime = 0;
    float waiteTime = 50;
    public bool startTime = true;

    /// <summary>
    /// Handle returned by TimerScheduler.AddTimer, kept so DelayToOpenADs can remove that timer.
    /// </summary>
    uint DelayADsTimer = 0;

    public bool isLoadingFinish = true;

    Action LoadingSuccess;
    Action ADForWaterAction;
    Action ADForFuelAction;
    Action ADForMoneyAction;

    public bool isBoardAds = false;

    public string companyName;

    uint timr1 = 0;

    public bool isGuard = false;
    /// <summary>
    /// Stores the singleton and keeps the object across scene loads. It writes CheckFirstInGame = 1
    /// at each start, so the == 0 gates below and the delay in StartADsTimer apply only if that key
    /// is set back to 0 after Awake.
    /// </summary>
    void Awake ()
    {
        Instance = this;
        DontDestroyOnLoad (this.gameObject);
        PlayerPrefs.SetInt(PlayerPrefsIDS.CheckFirstInGame , 1);//默认开启广告
    }

    public void Init ()
    {
        this.gameObject.name = "UnityCallSDK";
    }

    private static void test ()
    {
        Debug.Log (" 测试");
    }

    /// <summary>
    /// 调用Android或IOS的动态库函数
    /// </summary>
    /// <param name="funcName">方法名</param>
    public static void U3dCallSDK (string funcName, params object[] obj)
    {
        // Sends funcName and two strings to the static U3dCallIOS. One argument fills strKey, two
        // fill strKey and value, and any other count, three included, leaves both as "strNull";
        // for example, U3dCallSDK("105") sends ("105", "strNull", "strNull"). The loading flag is
        // set before the call is attempted. paramstr feeds only the log, and exceptions are logged
        // and swallowed, so callers get no failure signal.
        if(funcName == ADsID.Loading)
        { 
            Instance.loadingDoing = true;
        }
        Debug.Log (funcName + "   检查");
        try {
            string paramstr = string.Empty;
            if (obj != null && obj.Length > 0) {
                for (int i = 0; i < obj.Length; i++) {
                    paramstr += obj[i].ToString () + ",";
                }


            }
            Debug.Log (funcName + ":" + paramstr);
            if (U3dPlugin == null) {
                U3dPlugin = new AndroidJavaClass (SDK_JAVA_CLASS);
            }
            if (U3dPlugin != null) {

                string strKey = "strNull";
                string value = "strNull";
                if (obj != null && obj.Length == 1) {
                    strKey = obj[0].ToString ();

                } else if (obj != null && obj.Length == 2) {
                    strKey = obj[0].ToString ();
                    value = obj[1].ToString ();
                }
                U3dPlugin.CallStatic ("U3dCallIOS", funcName, strKey, value);
            } else {
                Debug.Log ("not find java classcom.obritra.sdk.U3dPlugin");
            }


        } catch (Exception e) {
            Debug.Log ("not find func" + e);

        }
    }

    /// <summary>
    /// 调用Android或IOS的动态库函数
    /// </summary>
    /// <param name="funcName">方法名</param>
    public static void U3dCallSDKGameProgress (string funcName, string arg1, string arg2, string arg3, string arg4 )
    {
        // Null arguments become empty strings before the call, so getGameProgress receives four
        // non-null argument strings after funcName.
        try 
        {
            if (U3dPlugin == null)
            {
                U3dPlugin = new AndroidJavaClass(SDK_JAVA_CLASS);
            }
            if (U3dPlugin != null)
            {
                if (arg1 == null)
                    arg1 = "";
                if (arg2 == null)
                    arg2 = "";
                if (arg3 == null)
                    arg3 = "";
                if (arg4 == null)
                	arg4 = "";
                U3dPlugin.CallStatic("getGameProgress", funcName, arg1, arg2, arg3, arg4);
            }
            else
            {
                Debug.Log("not find java classcom.obritra.sdk.U3dPlugin");
            }
        }
        catch (Exception e) {
            Debug.Log("not find func"+e);
        }
    }

    public static void U3dCallSDKGameProgressZYSDK (string key, string value)
    {
        try 
        {
            if (U3dPlugin == null)
            {
                U3dPlugin = new AndroidJavaClass(SDK_JAVA_CLASS);
            }
            if (U3dPlugin != null)
            {
                U3dPlugin.CallStatic("getGameProgressZYSDK", key, value);
            }
            else
            {
                Debug.Log("not find java classcom.obritra.sdk.U3dPlugin");
            }
        }
        catch (Exception e) {
            Debug.Log("not find func"+e);
        }
    }

    /// <summary>
    /// Calls U3dCallIOSBackString synchronously and splits the reply on commas; callers read
    /// element [0] as the state. Any exception, including a null reply that makes Split throw,
    /// yields ["0"], which fails the "1"/"3" checks in the ad methods.
    /// </summary>
    public static string[] U3dCallSDKReturnString (string funcName, params object[] obj)
    {
        try {
            Debug.Log ("abc + 查询 " + funcName);
            if (U3dPlugin == null) {
                U3dPlugin = new AndroidJavaClass (SDK_JAVA_CLASS);
            }
            string strKey = "strNull";
            string value = "strNull";
            if (obj != null && obj.Length == 1) {
                strKey = obj[0].ToString ();
            } else if (obj != null && obj.Length == 2) {
                strKey = obj[0].ToString ();
                value = obj[1].ToString ();
            }
            string returnValue = U3dPlugin.CallStatic<string> ("U3dCallIOSBackString", funcName, strKey, value);
            return returnValue.Split (',');
        } catch (Exception) {
            Debug.Log ("not find func");
            return "0".Split (',');
        }
    }

    /// <summary>
    /// 调用Android或IOS的动态库函数
    /// </summary>
    public static void U3dCallFireBase (string id, string parameter, params object[] obj)
    {
        // Calls the same getGameProgress as U3dCallSDKGameProgress, with id and parameter followed
        // by three strings. One, two or three extras fill strKey, value and extra in order; zero,
        // or four or more, leave all three as "strNull".
        try {
            string paramstr = string.Empty;
            if (obj != null && obj.Length > 0) {
                for (int i = 0; i < obj.Length; i++) {
                    paramstr += obj[i].ToString () + ",";
                }
            }
            Debug.Log (id + ":" + paramstr);
            if (U3dPlugin == null) {
                U3dPlugin = new AndroidJavaClass (SDK_JAVA_CLASS);
            }
            if (U3dPlugin != null) {

                string strKey = "strNull";
                string value = "strNull";
                string extra = "strNull";
                if (obj != null && obj.Length == 1) {
                    strKey = obj[0].ToString ();

                } else if (obj != null && obj.Length == 2) {
                    strKey = obj[0].ToString ();
                    value = obj[1].ToString ();
                } else if (obj != null && obj.Length == 3) {
                    strKey = obj[0].ToString ();
                    value = obj[1].ToString ();
                    extra = obj[2].ToString ();
                }
                U3dPlugin.CallStatic ("getGameProgress", id, parameter, strKey, value, extra);
            } else {
                Debug.Log ("not find java classcom.obritra.sdk.U3dPlugin");
            }
        } catch (Exception e) {
            Debug.Log ("not find func" + e);
        }
    }

    



    /// <summary>
    /// Counts num down on a worker thread, one step per second. With num = 3 it reaches 0 after
    /// three seconds and the thread exits after the fourth sleep.
    /// </summary>
    public void StartTime ()
    {
        Thread thread = new Thread (new ThreadStart (ThreadTime));
        thread.Start ();


    }
    void ThreadTime ()
    {
        while (true) {
            Thread.Sleep (1000);
            if (num == 0) {
                break;
            }else
            {
                num--;
            }
            
        }
    }

    /// <summary>
    /// Keeps the thread in threadEight so StopThread can abort it. StopThread needs this method to
    /// have run first, since threadEight starts out null.
    /// </summary>
    public void StartTimeEight ()
    {
        threadEight = new Thread (new ThreadStart (ThreadTimeEight));
        threadEight.Start ();

    }
    void ThreadTimeEight ()
    {
        while (true) {
            Thread.Sleep (1000);
            if (eightNumber == 0) {
                break;
            }
            else 
            {
                eightNumber--;
            }

        }
        
    }
    Thread threadEight;
    public void StopThread ()
    {
        threadEight.Abort ();
        Debug.Log ("停止线程");
    }

    /// <summary>
    /// Stores closeUI and sends funcName as both the code and its single argument, giving
    /// (funcName, funcName, "strNull").
    /// </summary>
    public void U3dCallSDKAction (Action closeUI, string funcName)
    {

        _closeUI = closeUI;

        U3dCallSDK (funcName, funcName);

    }

    /// <summary>
    /// Sends the init code and stores the callback. SDKCallU3D invokes it without a null check on
    /// the "801" or "802" reply.
    /// </summary>
    public void InitAndroid (Action _InitAndroid)
    {



        U3dCallSDK (ADsID.initAndroid);

        InitAndroidAction = _InitAndroid;
    }

    /// <summary>
    /// The state reply arrives later through ThreadGetState and is handled by Banner.
    /// </summary>
    public void OpenBanner ()
    {
        if (!isADsOpen)
            return;
        if (!opened)
        {
            SendQueryStateID(ADsID.OpenBannerTop, Banner);

        }
    }
    /// <summary>
    /// With lastInterval = 100 and updateInterval = 30, the next query goes out on the first frame
    /// where realtime exceeds 130, and lastInterval then moves to that time.
    /// </summary>
    void TimeManager ()
    {
        float timeNow = Time.realtimeSinceStartup;
        if (timeNow > (lastInterval + updateInterval))
        {
            lastInterval = timeNow;
            OpenBanner();
        }
    }
    /// <summary>
    /// On state "1" or "3" it shows the banner, takes the next interval from timeInterval and takes
    /// the after-close interval from act. Both fields must parse as floats, or float.Parse throws.
    /// Any other state retries after 30 seconds.
    /// </summary>
    public void Banner (Data message)
    {
        string state = message.state;

        if (state == "1" || state == "3")
        {
            U3dCallSDK(ADsID.OpenBannerTop);
            updateTime = float.Parse(message.timeInterval);

            closedUpdateTime = float.Parse(message.act);
        }
        else
        {
            updateTime = 30;
        }

        updateInterval = updateTime;
    }
    public void CloseBanner ()
    {
        if(!isADsOpen)
            return;
        opened = true;
        OpenBannerNow = true;
        Debug.Log ("关闭  Banner");
        U3dCallSDK(ADsID.CloseBanner);
    }

    /// <summary>
    /// Registers the callback before calling getAndRe, so the entry exists by the time the reply
    /// comes back. strKey and value end up as the two empty strings in obj, and the returned string
    /// is discarded because the answer arrives later through ThreadGetState. On failure the error
    /// is logged and the callback stays registered.
    /// </summary>
    public static void SendQueryStateID (string _id, GetStateFunc _callBackEvent)
    {
        if (listEvent.ContainsKey (_id))
            listEvent[_id] = _callBackEvent;
        else
        {
            listEvent.Add (_id, _callBackEvent);
        }
        try {
            if (U3dPlugin == null) {
                U3dPlugin = new AndroidJavaClass (SDK_JAVA_CLASS);
            }
            if (U3dPlugin != null) {
                string[] obj = new string[] { string.Empty, string.Empty };
                string strKey = "strNull";
                string value = "strNull";
                if (obj != null && obj.Length == 1) {
                    strKey = obj[0].ToString ();
                } else if (obj != null && obj.Length == 2) {
                    strKey = obj[0].ToString ();
                    value = obj[1].ToString ();
                }
                U3dPlugin.CallStatic<string> ("getAndRe", _id, strKey, value);
            } else {
                Debug.Log ("not find java classcom.obritra.sdk.U3dPlugin");
            }


        } catch (Exception) {
            Debug.LogError (("发送查询状态id 出错"));

        }
    }

    /// <summary>
    /// Parses the reply into Data, runs the callback for its id and then removes it. Because the
    /// removal comes after the call, a callback that queries the same id again would lose its new
    /// entry.
    /// </summary>
    public void ThreadGetState (string message)
    {
        dataMessage = JsonUtility.FromJson<Data> (message);

        if (listEvent.ContainsKey (dataMessage.id))
        {
            listEvent[dataMessage.id] (dataMessage);
            listEvent.Remove (dataMessage.id);
        }

        else
        {
            Debug.LogError (("异步查询状态 出错"));
        }
    }


    /// <summary>
    /// Uses scaled deltaTime, so the count stops while Time.timeScale is 0. With waiteTime = 50 it
    /// queries after about 50 seconds of play, then sets startTime so the count waits for the
    /// outcome.
    /// </summary>
    public void StartFifty ()
    {

        if (!startTime)
        {

            fiftyTime += Time.deltaTime;

            if (fiftyTime >= waiteTime)
            {


                SendQueryStateID(ADsID.InsertAD_01, Fifty);

                startTime = true;

                fiftyTime = 0;


                Debug.Log ("50s显示一次广告");

            }


        }

    }



    /// <summary>
    /// When an ad is available it shows the mask, freezes time, takes the next wait from
    /// timeInterval and shows the ad. The "106" reply in SDKCallU3D undoes the freeze and restarts
    /// the count.
    /// </summary>
    void Fifty (Data message)
    {
        var state = message.state;

        Debug.Log ("50秒状态" + state);

        if (state == "1" || state == "3")
        {

            if (MaskMgr._Instance)
            {
                MaskMgr._Instance.Show();


            }


            Time.timeScale = 0;
            waiteTime = float.Parse (message.timeInterval);
            U3dCallSDK (ADsID.InsertAD_01);
        }
        else
        {
            // No ad will close to answer 106, so the countdown starts again here.
            startTime = false;
        }



    }


    /// <summary>
    /// Uses the synchronous state query instead of the listEvent callback path, so the decision is
    /// made within this call.
    /// </summary>
    public void KaiPing ()
    {



        string state = U3dCallSDKReturnString (ADsID.KaiPing) [0];

        if (state == "1" || state == "3")
        {
            U3dCallSDK(ADsID.KaiPing);

            if (PlayerPrefs.GetInt("KaiPingNumber") == 0)
            {
                PlayerPrefs.SetInt("KaiPingNumber", 1);
                U3dCallSDKGameProgress("KaiPingNumber", null, null, null, null);
            }

            U3dCallSDKGameProgress("KaiPingTimes", null, null, null, null);
        }



    }

    /// <summary>
    /// Acts only when CheckFirstInGame is 0. It schedules DelayToOpenADs after 2 * 60 * 1000 =
    /// 120000 ms, and TimerScheduler.Tick in Update drives that timer.
    /// </summary>
    public void StartADsTimer()
    {
        if (PlayerPrefs.GetInt (PlayerPrefsIDS.CheckFirstInGame) == 0)
        {
            //根据需求进行2分钟展示
            Debug.Log ("第一次打开游戏，2分钟之后再开广告");
            DelayADsTimer = TimerScheduler.AddTimer (2 * 60 * 1000, 0, DelayToOpenADs);
        }
            
    }

    /// <summary>
    /// Removes its own timer and sets CheckFirstInGame to 1, which opens the gated ad methods and
    /// the Update checks.
    /// </summary>
    private void DelayToOpenADs()
    {

        TimerScheduler.RemoveTimer (DelayADsTimer);
    	PlayerPrefs.SetInt (PlayerPrefsIDS.CheckFirstInGame, 1);
        Debug.Log ("2分钟到了开启广告");
    }
        
    public void InformationBoard ()
    {


        string state =  U3dCallSDKReturnString(ADsID.InformationBoard) [0];

        if (state == "1" || state == "3")
        {
            U3dCallSDK(ADsID.InformationBoard, Array.Empty<object>());

        }
       
    }

    /// <summary>
    /// When CheckFirstInGame is 0 it returns before storing the callback, so _LoadingSuccess is not
    /// run on that path. If an ad is shown, completion arrives as the "113" reply, which invokes
    /// LoadingSuccess; with no ad the callback runs here at once.
    /// </summary>
    public void Loading (Action _LoadingSuccess)
    {


        Debug.Log("Loading");

        if (PlayerPrefs.GetInt (PlayerPrefsIDS.CheckFirstInGame) == 0)
        {
            return;
        }
        LoadingSuccess = _LoadingSuccess;


        string state = U3dCallSDKReturnString(ADsID.Loading) [0];
        if (state == "1" || state == "3")
        {
            Instance.isLoadingFinish = false;

            U3dCallSDK(ADsID.Loading, Array.Empty<object>());
            // Pauses the interstitial countdown while the loading ad is up; the "113" reply
            // restarts it.
            Instance.startTime = true;
            if (MaskMgr._Instance)
            {
                MaskMgr._Instance.Show();
            }
        } else
        {
            if (LoadingSuccess != null)
            {
                LoadingSuccess.Invoke();
            }
        }
    }

    /// <summary>
    /// Invokes the callback stored by Loading without a null check, so Loading must have stored one
    /// first.
    /// </summary>
    public void LoadSuccessed ()
    {
        LoadingSuccess.Invoke();
    }

    /// <summary>
    /// SelectLevelPannel, Pause, GameFailed and GameSucces follow the same pattern: check the
    /// CheckFirstInGame gate, query the state, and show the ad and the mask on "1" or "3". The
    /// matching reply code (118, 108, 105, 131 or 114) only hides the mask.
    /// </summary>
    public void OpenStorePannel ()
    {

        if (PlayerPrefs.GetInt (PlayerPrefsIDS.CheckFirstInGame) == 0)
        {
            return;
        }
        Debug.Log ("打开商店界面");

        string state = U3dCallSDKReturnString(ADsID.StorePannel) [0];

        if (state == "1" || state == "3")
        {
            U3dCallSDK(ADsID.StorePannel, Array.Empty<object>());

            if (MaskMgr._Instance)
            {
                MaskMgr._Instance.Show();
            }
        }
       

    }

    public void SelectLevelPannel ()
    {

        if (PlayerPrefs.GetInt (PlayerPrefsIDS.CheckFirstInGame) == 0)
        {
            return;
        }

        string state = U3dCallSDKReturnString(ADsID.SelectLvel) [0];

        if (state == "1" || state == "3")
        {
            U3dCallSDK(ADsID.SelectLvel, Array.Empty<object>());

            if (MaskMgr._Instance)
            {
                MaskMgr._Instance.Show();
            }
        }
        
    }

    public void Pause ()
    {
        Debug.LogError("暂停页面");

        if (PlayerPrefs.GetInt (PlayerPrefsIDS.CheckFirstInGame) == 0)
        {
            return;
        }

        string state = U3dCallSDKReturnString(ADsID.Pause) [0];

        if (state == "1" || state == "3")
        {
            U3dCallSDK(ADsID.Pause, Array.Empty<object>());
            if (MaskMgr._Instance)
            {
                MaskMgr._Instance.Show();
            }
        }
        

        

    }

    public void GameFailed ()
    {

        if (PlayerPrefs.GetInt (PlayerPrefsIDS.CheckFirstInGame) == 0)
        {
            return;
        }
        string state = U3dCallSDKReturnString(ADsID.Faild) [0];

        if (state == "1" || state == "3")
        {
            U3dCallSDK(ADsID.Faild, Array.Empty<object>());
            if (MaskMgr._Instance)
            {
                MaskMgr._Instance.Show();
            }
        }

        

    }

    public void GameSucces ()
    {

         Debug.Log("关卡胜利");
        if (PlayerPrefs.GetInt (PlayerPrefsIDS.CheckFirstInGame) == 0)
        {
            return;
        }

        string state =U3dCallSDKReturnString(ADsID.Win) [0];

        if (state == "1" || state == "3")
        {
            U3dCallSDK(ADsID.Win, Array.Empty<object>());
            if (MaskMgr._Instance)
            {
                MaskMgr._Instance.Show();
            }
        }
        

        

    }

    /// <summary>
    /// Stores the reward callback first; it runs when the "50" reply arrives. With no ad a dialog
    /// is shown, but the callback stays stored. ADForFuel and ADForMoney work the same way with
    /// "51" and "52".
    /// </summary>
    public void ADForWater (Action action)
    {
        ADForWaterAction = action;



        string state = U3dCallSDKReturnString(ADsID.ADForWater) [0];

        if (state == "1" || state == "3")
        {
            U3dCallSDK(ADsID.ADForWater, Array.Empty<object>());
        }else
        {
            if (DialogMgr._Instance)
            {
                DialogMgr._Instance.ShowDialog("暂无广告");
            }
        }
    }

    public void ADForFuel (Action action)
    {
        ADForFuelAction = action;

        string state = U3dCallSDKReturnString(ADsID.ADForFuel) [0];

        if (state == "1" || state == "3")
        {
            U3dCallSDK(ADsID.ADForFuel, Array.Empty<object>());
        }else
        {
            if (DialogMgr._Instance)
            {
                DialogMgr._Instance.ShowDialog("暂无广告");
            }
        }

    }

    public void ADForMoney (Action action)
    {
        ADForMoneyAction = action;

        string state = U3dCallSDKReturnString(ADsID.ADForMoney) [0];

        if (state == "1" || state == "3")
        {
            U3dCallSDK(ADsID.ADForMoney, Array.Empty<object>());
        }else
        {
            if (DialogMgr._Instance)
            {
                DialogMgr._Instance.ShowDialog("暂无广告");
            }
        }

    }

    /// <summary>
    /// Unlike the ad methods, this proceeds on state "0". The grant itself happens when the "1"
    /// reply reaches SDKCallU3D. Coin_5w and Coin_10w pair with "2" and "3".
    /// </summary>
    public void Coin_2w ()
    {

        string state = U3dCallSDKReturnString(ADsID.Coin_2w) [0];

        if (state == "0")
        {
            U3dCallSDK(ADsID.Coin_2w, Array.Empty<object>());
        }

    }

    public void Coin_5w ()
    {

        string state = U3dCallSDKReturnString(ADsID.Coin_5w) [0];

        if (state == "0")
        {
            U3dCallSDK(ADsID.Coin_5w, Array.Empty<object>());
        }

    }

    public void Coin_10w ()
    {

        string state = U3dCallSDKReturnString(ADsID.Coin_10w)[0];

        if (state == "0")
        {
            U3dCallSDK(ADsID.Coin_10w, Array.Empty<object>());
        }

    }

    public void GetCompanyName(string _companyName)
    {
        companyName = _companyName;
    }

    /// <summary>
    /// sdk调u3d方法
    /// </summary> 
    public void SDKCallU3D(string s)
    {
        // Splits the message on '|' and switches on the first part; "802|0" gives code "802".
        // strData takes the second part only when there are exactly two parts. Most codes echo an
        // ADsID value sent earlier, so changing one there needs the matching case label changed
        // here.
        Debug.Log ("ABCDE  收到消息：" + s);

        if (!string.IsNullOrEmpty(s))
        {

            string[] strArr = s.Split('|');

            string strData = string.Empty;

            if (strArr.Length == 2)
            {
                strData = strArr[1];
            }
            else
            {
                strData = string.Empty;
            }

            Debug.Log("SDKCallU3D.strs[0]:" + strArr[0]);

            switch (strArr[0])
            {
                // Interstitial closed: restore time, hide the mask and restart the countdown that
                // Fifty paused.
                case "106":
                    {
                        Time.timeScale = 1;
                        if (MaskMgr._Instance)
                        {
                            MaskMgr._Instance.Hide();
                        }
                        startTime = false;

                    }
                    break;
                // Loading ad closed: same restore, then LoadingSuccess runs without a null check,
                // so Loading must have stored it.
                case "113":
                    {

                        Time.timeScale = 1;
                        Instance.startTime = false;

                        if(MaskMgr._Instance)
                        {
                        	MaskMgr._Instance.Hide();
                   		 }

                        LoadingSuccess.Invoke();

                    }
                    break;
                // After a banner close, the next query waits closedUpdateTime seconds (taken from
                // act in Banner) from the last query instead of the usual interval. For example,
                // lastInterval 100 and closedUpdateTime 60 give the next query after 160. A value
                // of 0 keeps the current interval.
                case "150":
                    {


                        if (closedUpdateTime != 0)
                        {
                            updateInterval = closedUpdateTime;

                            Debug.Log("关闭60秒bannner");
                        }

                    }
                    break;
                case "151":
                    {
                        if (isBoardAds)
                            Instance.InformationBoard ();
                    }
                    break;
                case "152":
                    {


                    }
                    break;
                case "153":
                    {

                    }
                    break;
                // 801 and 802 differ in isInitSucced; both run KaiPing and then InitAndroidAction,
                // which InitAndroid must have set.
                case "801":
                    {
                        isInitSucced = true;
                        KaiPing();
                        InitAndroidAction.Invoke();
                        Debug.Log("开屏801");
                    }
                    break;
                case "802":
                    {
                        isInitSucced = false;

                        KaiPing();

                        Debug.Log("开屏802");
                        InitAndroidAction.Invoke();

                    }
                    break;

                // These codes only hide the mask; time scale is left alone because the matching ad
                // methods do not change it.
                case "105":
                    if (MaskMgr._Instance)
                    {
                        MaskMgr._Instance.Hide();
                    }
                    break;
                case "118":
                    {
                        if (MaskMgr._Instance)
                        {
                            MaskMgr._Instance.Hide();
                        }
                       

                    }
                    break;
                case "108":
                    {
                        if (MaskMgr._Instance)
                        {
                            MaskMgr._Instance.Hide();
                        }
                       

                    }
                    break;
                case "114":
                    {

                        if (MaskMgr._Instance)
                        {
                            MaskMgr._Instance.Hide();
                        }
                        

                    }
                    break;
                case "131":
                    {

                        if (MaskMgr._Instance)
                        {
                            MaskMgr._Instance.Hide();
                        }
                        

                    }
                    break;

                // Reward replies run the callback stored by the matching ADFor method, if one
                // exists. The callback is kept afterwards, so a repeated reply runs it again.
                case "50":
                    {
                        if (ADForWaterAction != null)
                        {
                            ADForWaterAction.Invoke();
                        }

                    }
                    break;

                case "51":
                    {
                        if (ADForFuelAction != null)
                        {
                            ADForFuelAction.Invoke();
                        }

                    }
                    break;

                case "52":
                    {

                        if (ADForMoneyAction != null)
                        {
                            ADForMoneyAction.Invoke();
                        }

                    }
                    break;

                // Purchase replies grant the item through LocalPlayer and show a success dialog.
                case "1":
                    {

                        LocalPlayer.Instance().AddPurchase("com.jallerel.fes.12k");


                        if (DialogMgr._Instance)
                        {
                            DialogMgr._Instance.ShowDialog("购买成功！");
                        }
                    }
                    break;
                case "2":
                    {

                        LocalPlayer.Instance().AddPurchase("com.jallerel.fes.30k");

                        if (DialogMgr._Instance)
                        {
                            DialogMgr._Instance.ShowDialog("购买成功！");
                        }
                    }
                    break;
                case "3":
                    {

                        LocalPlayer.Instance().AddPurchase("com.jallerel.fes.100k");


                        if (DialogMgr._Instance)
                        {
                            DialogMgr._Instance.ShowDialog("购买成功！");
                        }
                    }
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Each frame it counts down the static timer and lets the X key inject the "802|0" reply. It
    /// runs the banner check when index is 0 and ads are enabled, and the interstitial countdown
    /// while startTime is false. Then it ticks TimerScheduler so scheduled callbacks such as
    /// DelayToOpenADs fire.
    /// </summary>
    void Update ()
    {
        if (UnityCallSDK.timer > 0f)
        {
            UnityCallSDK.timer -= Time.unscaledDeltaTime;

            if (UnityCallSDK.timer <= 0f)
            {
                UnityCallSDK.timeDone = true;
            }
        }

        if (Input.GetKeyDown(KeyCode.X))
        {
            SDKCallU3D("802|0");
        }
        
        if (Instance.index == 0 && PlayerPrefs.GetInt(PlayerPrefsIDS.CheckFirstInGame) != 0)
        {
            TimeManager();
           
        }

        if (!Instance.startTime && PlayerPrefs.GetInt(PlayerPrefsIDS.CheckFirstInGame) != 0)
        {
            StartFifty();
        }

        TimerScheduler.Tick();

    }


}
