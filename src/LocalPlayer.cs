/// <summary>
/// Holds the player's settings, currency values, ownership sets and profile as a lazily created
/// singleton, and moves that state to and from save data. PrepareSaveData gathers fields plus
/// profile, API, achievement and game data into a dictionary. Save turns that into JSON, checksums
/// it with MD5, encrypts it with a key built from the profile's UniqueId, writes it to PlayerPrefs
/// and, with Services on, stages a cloud copy in _savebin. Loading runs the other way:
/// LoadFromLocal decrypts and checks the checksum, Load chooses local or cloud data by play time,
/// and LoadServerSave checks a salted hash. All three end in LoadFromString. Purchase and refund
/// ids pass between callers through locked lists.
/// </summary>
public class LocalPlayer {
    public int VehicleID;
    public bool Rated;
    public float SoundFxVolume = 0.4f;
    public float MusicVolume = 0.4f;
    public GearboxType Gearbox;
    public int DriveCam = 2;
    public bool Traffic = true;
    /// <summary>
    /// Kept unless a loaded save carries a Spawn key.
    /// </summary>
    public string Spawn = "-172_-138 IWNorth";
    /// <summary>
    /// Defaults to 1 and is saved under the Steering key only when changed from that value.
    /// </summary>
    public float SSensitivity = 1f;
    /// <summary>
    /// DayNightType, RainMode, ShadowMode and MirrorMode default to 0. They are saved only when
    /// nonzero and restored only when their key exists, so a save without them leaves the current
    /// values in place.
    /// </summary>
    public int DayNightType;
    public int RainMode;
    public int ShadowMode;
    public int MirrorMode;
    public float TimeStart;
    public float TimeOfDay = 0.5f;
    public int DayLength = 1200;
    public string Token;
    public bool ServerSaved = true;
    /// <summary>
    /// When true, Save stages a cloud copy and Load looks at ServiceSavedData.
    /// </summary>
    public bool Services;
    public int Fires;
    public int AdValue;
    public string SaveGameVersion;
    public Quality GameQuality;
    public float FuelPrice = 1f;
    public float SuppressantPrice = 1.56f;
    public InputMode InputMode = InputMode.eButtons;
    public int AdConf = 1;

    /// <summary>
    /// Pending purchase ids, read with GetPurchase and removed with RemovePurchase; every access
    /// locks the list.
    /// </summary>
    protected System.Collections.Generic.List<string> _purchases = new System.Collections.Generic.List<string> ();
    /// <summary>
    /// Pending refund ids; GetRefund takes them out one at a time under a lock.
    /// </summary>
    protected System.Collections.Generic.List<string> _refunds = new System.Collections.Generic.List<string> ();
    /// <summary>
    /// Owned item ids, used as a set: only the keys are checked here, and adding an existing key
    /// does nothing.
    /// </summary>
    protected System.Collections.Generic.Dictionary<int, bool> _items = new System.Collections.Generic.Dictionary<int, bool>();
    protected System.Collections.Generic.Dictionary<string, bool> _iaps = new System.Collections.Generic.Dictionary<string, bool>();
    protected System.Collections.Generic.Dictionary<string, bool> _freeiaps = new System.Collections.Generic.Dictionary<string, bool>();
    
    private  int _funds; // is an int to avoid jiggling
    /// <summary>
    /// Stored multiplied by 29 and divided back on read, so whole values round-trip: setting 150
    /// stores 4350 and reads back 150.
    /// </summary>
    public int Funds {
        get {
            return _funds / 29;
        }
        set {
            _funds = value * 29;
        }
    }

    public bool SaveGameLoaded;
    public bool RealGameplay;
    public bool LoadAdOnLevelLoad;
    
    protected string _deviceid;
    /// <summary>
    /// Generated on first read from 16 random bytes passed through SSTools.GetHexString, then kept.
    /// LoadFromString replaces it with a saved DeviceID, so the id carries over between saves.
    /// </summary>
    public string DeviceID {
        get {
            if( _deviceid == null ) {
                var bytes = new byte[16];
                using( var rng = new System.Security.Cryptography.RNGCryptoServiceProvider() ) {
                    rng.GetBytes( bytes );
                }
                _deviceid = SSTools.GetHexString( bytes );
            }
            return _deviceid;
        }
    }

    protected Profile _activeProfile;
    protected int _totalPlayTime;
    protected float _bonus;
    /// <summary>
    /// Stored multiplied by 91 and divided on read; setting 2 stores 182 and reads back about 2,
    /// within float rounding.
    /// </summary>
    public float Bonus {
        get {
            return _bonus / 91.0f;
        }
        set {
            _bonus = value * 91.0f;
        }
    }

    /// <summary>
    /// Saved play time plus the seconds since the app started, rounded. With _totalPlayTime at 3600
    /// and realtimeSinceStartup at 12.6, this gives 3613.
    /// </summary>
    public int TotalPlayTimeSeconds {
        get {
            return UnityEngine.Mathf.RoundToInt( _totalPlayTime + UnityEngine.Time.realtimeSinceStartup );
        }
    }

    public System.TimeSpan TotalPlayTime {
        get {
            return System.TimeSpan.FromSeconds( TotalPlayTimeSeconds );
        }
    }

    private static LocalPlayer _instance;
    private AdsManager _ads;
    /// <summary>
    /// Cloud payload built by Save. While it is non-null, Save still writes locally but does not
    /// stage another cloud copy.
    /// </summary>
    private byte[] _savebin;
    /// <summary>
    /// Save JSON from the platform service. Load reads its TotalPlayTime key and may load it in
    /// place of the local save.
    /// </summary>
    public string ServiceSavedData;
    public bool ServiceInitializeCompleted;

    public AdsManager Ads {
        get {
            return _ads;
        }
    }

    /// <summary>
    /// Private, so instances come only from Instance(); starts with a new default profile and an
    /// AdsManager.
    /// </summary>
    private LocalPlayer() {
        _activeProfile = CreateNewProfile();
        // fake uniqueid until ss assigns one
        var bytes = new byte[16];
        using( var rng = new System.Security.Cryptography.RNGCryptoServiceProvider() ) {
            rng.GetBytes( bytes );
        }
        _activeProfile.UniqueId = SSTools.GetHexString( bytes );
        _ads = new AdsManager();
    }

    /// <summary>
    /// True whenever a non-empty Token is set.
    /// </summary>
    public bool Online {
        get {
            return !string.IsNullOrEmpty( Token );
        }
    }

    public Profile ActiveProfile {
        get {
            return _activeProfile;
        }
        set {
            _activeProfile = value;
        }
    }

    /// <summary>
    /// Creates the single LocalPlayer on the first call and returns that same object afterwards.
    /// </summary>
    public static LocalPlayer Instance() {
        if( _instance == null )
            _instance = new LocalPlayer();
        return _instance;
    }

    public bool IsItem( int id ) {
        return _items.ContainsKey( id );
    }

    /// <summary>
    /// Adding an id that is already owned is ignored, and RemoveItem likewise ignores unknown ids.
    /// </summary>
    public void AddItem( int id ) {
        if( !IsItem( id ) )
            _items.Add( id, true );
    }

    public void RemoveItem( int id ) {
        if( IsItem( id ) )
            _items.Remove( id );
    }

    public void ClearItems() {
        _items.Clear();
    }

    /// <summary>
    /// IAP ids are kept as a set in the same way as items; IsAds checks this set.
    /// </summary>
    public void AddIap( string iapid ) {
        if( !_iaps.ContainsKey( iapid ) )
            _iaps.Add( iapid, true );
    }

    public bool IsIap( string iapid ) {
        return _iaps.ContainsKey( iapid );
    }

    public void ClearIap() {
        _iaps.Clear();
    }

    /// <summary>
    /// Free IAP ids form a set separate from bought ones, so IsIap does not see them.
    /// </summary>
    public void AddFreeIap( string iapid ) {
        if( !_freeiaps.ContainsKey( iapid ) )
            _freeiaps.Add( iapid, true );
    }

    public bool IsFreeIap( string iapid ) {
        return _freeiaps.ContainsKey( iapid );
    }

    public void ClearFreeIap() {
        _freeiaps.Clear();
    }

    /// <summary>
    /// Builds a Profile from a dictionary with a default name, id -1 and an empty token.
    /// </summary>
    public Profile CreateNewProfile() {
        System.Collections.Generic.Dictionary<string, object> newProfile = new System.Collections.Generic.Dictionary<string, object>() {
            {"name", "Fire Engine I" },
            {"id", -1 },
            {"token", string.Empty }
        };
        return new Profile( newProfile );
    }

    /// <summary>
    /// Booleans are written as 1 or 0 and enums as ints, matching the reads in LoadFromString.
    /// Reading DeviceID here creates an id if none exists yet.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, object> PrepareSaveData( GameDataProperties gdp ) {
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add( "Version", Globals.VERSION );
        data.Add( "MusicVolume", MusicVolume );
        data.Add( "SoundFxVolume", SoundFxVolume );
        data.Add( "VehicleID", VehicleID );
        data.Add( "InputMode", (int)InputMode );
        data.Add( "Quality", (int)GameQuality );
        data.Add( "Gearbox", (int)Gearbox );
        data.Add( "Rated", Rated ? 1 : 0 );
        data.Add( "DriveCam", DriveCam );
        data.Add( "Traffic", Traffic ? 1 : 0 );
        data.Add( "DeviceID", DeviceID );
        data.Add( "TotalPlayTime", TotalPlayTimeSeconds );

        // Steering and the four mode settings are written only when they differ from their
        // defaults of 1 and 0.
        if( SSensitivity != 1.0f )
            data.Add( "Steering", SSensitivity );

        if( DayNightType != 0 )
            data.Add( "DayNightType", DayNightType );

        if( RainMode != 0 )
            data.Add( "RainMode", RainMode );

        if( ShadowMode != 0 )
            data.Add( "ShadowMode", ShadowMode );

        if( MirrorMode != 0 )
            data.Add( "MirrorMode", MirrorMode );
        
        // These four entries hold nested data produced by other objects; APIManager.Instance and
        // AchievementManager.Instance must exist when this runs.
        data.Add( "Profile", _activeProfile.Dict );
        data.Add( "LS", APIManager.Instance.Serialize() );
        data.Add( "Achievements", AchievementManager.Instance.Serialize() );
        data.Add( "GameData", gdp.Data );
        return data;
    }

    public void Save( GameDataProperties gdp ) {
        var data = PrepareSaveData( gdp );

        var jsData = MiniJSONSS.Json.Serialize( data );

        // The MD5 is taken over the plain JSON before encryption, so the stored serial lets
        // LoadFromLocal check the decrypted text. The same hash is also passed to Encrypt.
        var md5 = SSTools.GetMD5( jsData );
        string serial = SSTools.GetBase64( md5 );

        // The key is "SS" followed by UniqueId, or just "SS" when there is none. LoadFromLocal
        // picks its key the same way from the stored uniqueid, so the two must stay in step.
        if( string.IsNullOrEmpty( ActiveProfile.UniqueId ) ) {
            UnityEngine.Debug.Log( "Save with no Uniqueid" );
            jsData = SSTools.Encrypt( jsData, "SS", md5 );
        } else {
            jsData = SSTools.Encrypt( jsData, "SS" + ActiveProfile.UniqueId, md5 );
        }

        // A null result from Encrypt leaves any earlier save in PlayerPrefs untouched.
        if( jsData == null )
            return;

        UnityEngine.PlayerPrefs.SetString( "save", jsData );
        UnityEngine.PlayerPrefs.SetString( "serial", serial );
        UnityEngine.PlayerPrefs.SetString( "uniqueid", ActiveProfile.UniqueId );
        UnityEngine.PlayerPrefs.Save();
        if( Services ) {
            // Only one cloud payload is staged at a time; a second Save while one is pending stops
            // here, after the local write.
            if( _savebin != null ) {
                UnityEngine.Debug.Log( "GooglePlayServices Cloud save in progress!" );
                return;
            }
            System.Collections.Generic.Dictionary<string, object> cloudSave = new System.Collections.Generic.Dictionary<string, object>();
            cloudSave.Add( "save", jsData );
            cloudSave.Add( "serial", serial );
            cloudSave.Add( "uniqueid", ActiveProfile.UniqueId );
            _savebin = System.Text.Encoding.UTF8.GetBytes( MiniJSONSS.Json.Serialize( cloudSave ) );
        }
    }

    /// <summary>
    /// Returns true when either the local or the cloud save loads. Example: with 3600 s of local
    /// play time and 5000 s in the cloud, the local save loads first and the cloud save is then
    /// loaded on top. If the local load fails, any cloud play time above 0 loads the cloud save.
    /// </summary>
    public bool Load( GameDataProperties gdp ) {
        int cloudPlayTime = 0;
        if( Services && !string.IsNullOrEmpty( ServiceSavedData ) ) {
            System.Collections.Generic.Dictionary<string, object> data = MiniJSONSS.Json.Deserialize( ServiceSavedData ) as System.Collections.Generic.Dictionary<string, object>;
            if( data.ContainsKey( "TotalPlayTime" ) )
                cloudPlayTime = SSTools.GetDictInt( "TotalPlayTime", data );
        }

        // LoadFromLocal must run before the comparison because it sets _totalPlayTime from the
        // local save. When the cloud save is loaded over it, keys the cloud save lacks keep their
        // local values.
        if( LoadFromLocal( gdp ) ) {
            if( _totalPlayTime < cloudPlayTime ) {
                return LoadFromString( ServiceSavedData, gdp );
            }
            return true;
        } else {
            if( cloudPlayTime > 0 ) {
                return LoadFromString( ServiceSavedData, gdp );
            }
        }
        return false;
    }

    /// <summary>
    /// Fails when there is no save, the serial is empty, decryption returns null, or the MD5 of the
    /// decrypted text does not match the serial.
    /// </summary>
    public bool LoadFromLocal( GameDataProperties gdp ) {
        if( !UnityEngine.PlayerPrefs.HasKey( "save" ) ) {
            return false;
        }
        string jsonData = UnityEngine.PlayerPrefs.GetString( "save" );
        string serial = UnityEngine.PlayerPrefs.GetString( "serial" );
        string uniqueid = UnityEngine.PlayerPrefs.GetString( "uniqueid" );

        if( serial.Length == 0 ) {
            // no Md5 control
            return false;
        }

        if( !string.IsNullOrEmpty( uniqueid ) ) {
            jsonData = SSTools.Decrypt( jsonData, "SS" + uniqueid, SSTools.GetBytes( serial ) );
        } else {
            jsonData = SSTools.Decrypt( jsonData, "SS", SSTools.GetBytes( serial ) );
        }

        if( jsonData == null )
            return false;

        var md5 = SSTools.GetMD5( jsonData );
        var checkserial = SSTools.GetBase64( md5 );
        if( checkserial != serial ) {
            return false;
        }
        return LoadFromString( jsonData, gdp );
    }

    /// <summary>
    /// Expects save, savekey and ss entries. The save text goes through SSTools.GetBytes and is
    /// read back as UTF-8. It is accepted only if the Base64 MD5 of offset + "SS" + text + offset
    /// equals ss, which is what GetSaveSerial computes with key "SS". On a match, savekey is stored
    /// on the profile before loading.
    /// </summary>
    public bool LoadServerSave( System.Collections.IDictionary data, GameDataProperties gdp, string offset ) {
        string jssave = data["save"] as string;
        if( !string.IsNullOrEmpty( jssave ) ) {
            string savekey = data["savekey"] as string;
            string cloudmd5 = data["ss"] as string;
            byte[] saveser = SSTools.GetBytes( jssave );
            jssave = System.Text.Encoding.UTF8.GetString( saveser, 0, saveser.Length );

            var md5 = SSTools.GetMD5( offset + "SS" + jssave + offset );
            var resserial = SSTools.GetBase64( md5 );
            if( resserial == cloudmd5 ) {
                // all is valid
                ActiveProfile.SaveKey = savekey;
                return LoadFromString( jssave, gdp );
            }
        }
        return false;
    }

    /// <summary>
    /// Core settings are always assigned. Spawn, Traffic, Steering, the mode settings, DeviceID,
    /// play time, Profile, GameData, LS and Achievements change only when their key is present. The
    /// only false return is for text that does not parse to a dictionary.
    /// </summary>
    private bool LoadFromString( string data, GameDataProperties gdp ) {
        System.Collections.Generic.Dictionary<string, object> loadedSave = MiniJSONSS.Json.Deserialize( data ) as System.Collections.Generic.Dictionary<string, object>;
        if( loadedSave == null )
            return false;
        SaveGameVersion = SSTools.GetDictString( "Version", loadedSave );
        MusicVolume = SSTools.GetDictFloat( "MusicVolume", loadedSave );
        SoundFxVolume = SSTools.GetDictFloat( "SoundFxVolume", loadedSave );
        VehicleID = SSTools.GetDictInt( "VehicleID", loadedSave );
        InputMode = (InputMode)SSTools.GetDictInt( "InputMode", loadedSave );
        Gearbox = (GearboxType)SSTools.GetDictInt( "Gearbox", loadedSave );
        GameQuality = (Quality)SSTools.GetDictInt( "Quality", loadedSave );
        if( loadedSave.ContainsKey( "Spawn" ) )
            Spawn = SSTools.GetDictString( "Spawn", loadedSave );

        Rated = SSTools.GetDictInt( "Rated", loadedSave ) == 1;
        if( loadedSave.ContainsKey( "Traffic" ) ) {
            Traffic = SSTools.GetDictInt( "Traffic", loadedSave ) == 1;
        }
        DriveCam = SSTools.GetDictInt( "DriveCam", loadedSave );
        if( loadedSave.ContainsKey( "Steering" ) )
            SSensitivity = SSTools.GetDictFloat( "Steering", loadedSave );
        if( loadedSave.ContainsKey( "DayNightType" ) )
            DayNightType = SSTools.GetDictInt( "DayNightType", loadedSave );
        if( loadedSave.ContainsKey( "RainMode" ) )
            RainMode = SSTools.GetDictInt( "RainMode", loadedSave );
        if( loadedSave.ContainsKey( "ShadowMode" ) )
            ShadowMode = SSTools.GetDictInt( "ShadowMode", loadedSave );
        if( loadedSave.ContainsKey( "MirrorMode" ) )
            MirrorMode = SSTools.GetDictInt( "MirrorMode", loadedSave );
        if( loadedSave.ContainsKey( "DeviceID" ) )
            _deviceid = SSTools.GetDictString( "DeviceID", loadedSave );
        if( loadedSave.ContainsKey( "TotalPlayTime" ) )
            _totalPlayTime = SSTools.GetDictInt( "TotalPlayTime", loadedSave );
        if( loadedSave.ContainsKey( "Profile" ) )
            _activeProfile = new Profile( loadedSave["Profile"] as System.Collections.IDictionary );

        if( loadedSave.ContainsKey( "GameData" ) )
            gdp.Data = loadedSave["GameData"];

        // LS is skipped when APIManager.Instance is null.
        if( loadedSave.ContainsKey( "LS" ) && APIManager.Instance != null )
            APIManager.Instance.Deserialize( loadedSave["LS"] as System.Collections.IDictionary );

        if( loadedSave.ContainsKey( "Achievements" ) )
            AchievementManager.Instance.DeSerialize( loadedSave["Achievements"] as System.Collections.IDictionary );

        return true;
    }

    /// <summary>
    /// Same content as a local save minus Profile and DeviceID, returned as plain JSON without
    /// encryption.
    /// </summary>
    public string GetSaveForServer( GameDataProperties gdp ) {
        var data = PrepareSaveData( gdp );
        if( data.ContainsKey( "Profile" ) ) {
            data.Remove( "Profile" );
        }
        if( data.ContainsKey( "DeviceID" ) ) {
            data.Remove( "DeviceID" );
        }
        return MiniJSONSS.Json.Serialize( data );
    }

    /// <summary>
    /// Base64 MD5 of offset + key + s + offset; with key "SS" this matches the check in
    /// LoadServerSave.
    /// </summary>
    public static string GetSaveSerial( string s, string key, string offset ) {
        var md5 = SSTools.GetMD5( offset + key + s + offset );
        return SSTools.GetBase64( md5 );
    }

    /// <summary>
    /// Returns the oldest pending purchase without removing it, or null when there is none. Callers
    /// remove it with RemovePurchase once it has been handled.
    /// </summary>
    public string GetPurchase() {
        string e = null;
        lock( _purchases ) {
            if( _purchases.Count > 0 )
                return _purchases[0];
        }
        return e;
    }

    public void RemovePurchase( string e ) {
        lock( _purchases ) {
            _purchases.Remove( e );
        }
    }

    public void AddPurchase( string e ) {
        lock( _purchases ) {
           _purchases.Add( e );
        }
    }

    /// <summary>
    /// Takes the oldest pending refund out of the list and returns it, or null when the list is
    /// empty.
    /// </summary>
    public string GetRefund() {
        string e = null;
        lock (_refunds) {
            if (_refunds.Count <= 0) {
                return e;
            }
            e = _refunds[0];
            _refunds.Remove(e);
            return e;
        }
    }

    public void AddRefund( string id ) {
    }

    /// <summary>
    /// Ads stay on unless either of the two listed IAP ids has been bought.
    /// </summary>
    public bool IsAds() {
        return !IsIap( "com.jallerel.fes.30k" ) && !IsIap( "com.jallerel.fes.100k" );
    }

    /// <summary>
    /// ShadowMode 0 follows quality and is on for eMedium and eHigh; 1 forces shadows on; 2 or any
    /// other value turns them off.
    /// </summary>
    public bool IsShadows() {
        if( ShadowMode == 0 )
            return GameQuality == Quality.eMedium || GameQuality == Quality.eHigh;
        else if( ShadowMode == 1 )
            return true;
        else if( ShadowMode == 2 )
            return false;
        return false;
    }

    /// <summary>
    /// MirrorMode uses the same values as ShadowMode: 0 goes by quality, 1 is on, and anything else
    /// is off.
    /// </summary>
    public bool IsMirrors() {
        if( MirrorMode == 0 )
            return GameQuality == Quality.eMedium || GameQuality == Quality.eHigh;
        else if( MirrorMode == 1 )
            return true;
        else if( MirrorMode == 2 )
            return false;
        return false;
    }
}
