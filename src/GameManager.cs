/*
 * A scene manager reached through the static Instance that holds the local player, performance
 * stats and a game-data object it finds or creates on demand. Update drops the game to low quality
 * when the frame rate stays low. Static helpers rotate bits and search transform hierarchies.
 */
using UnityEngine;

public class GameManager : MonoBehaviour {

	public GameObject GameDataPrefab;

	PerformanceStats _stats;
	protected GameObject _localPlayer;
	protected int _lastReceiveTime;
	protected string _onscreenText;
	protected vp_Timer _onscreenTextTimer;
	protected LocalPlayer _local;
	GameDataProperties _gamedata;
	static GameManager _instance;
	protected GamepadPlayerInput _gamepadInput;
	protected bool _autoLowQuality;
	protected float _lowPerfStartTime;

	public static GameManager Instance() {
		return _instance;
	}

	public bool IsGamepad() {
		return _gamepadInput!=null;
	}

	public PerformanceStats PerfStats {
		get { return _stats; }
	}

	public GameObject LocalPlayer {
		get { return _localPlayer; }
	}

	public LocalPlayer Local {
		get { return _local; }
	}

	public GameDataProperties GameData {
		get {
			// Reuses an object named "_GameData_" if one exists; a new prefab instance gets that
			// name so later lookups find it.
			if( _gamedata==null ) {
				GameObject obj = GameObject.Find("_GameData_");
				if(obj==null) {
					obj = Object.Instantiate(GameDataPrefab);
					obj.name = "_GameData_";
				}
				_gamedata = obj.GetComponent<GameDataProperties>();
			}
			return _gamedata;
		}
	}

	protected virtual void Awake() {
		_local = global::LocalPlayer.Instance();
		// The last manager to wake is the one Instance returns.
		_instance = this;
		Application.runInBackground = false;
	}

	/// <summary>
	/// C# uses only the low five bits of a shift count, so a count of 0 returns the value
	/// unchanged; RotateLeft(0x80000001, 1) gives 0x00000003.
	/// </summary>
	public static uint RotateLeft(uint value, int count) {
		return (value << count) | (value >> (32 - count));
	}
	public static uint RotateRight(uint value, int count) {
		return (value >> count) | (value << (32 - count));
	}

	void OnDestroy() {
		if( _onscreenTextTimer ) {
			_onscreenTextTimer.Cancel();
			_onscreenTextTimer = null;
		}
	}

	protected virtual void Start() {
		_stats = GetComponent<PerformanceStats>();
	}

	protected virtual void Update() {
		// A _lowPerfStartTime of 0 means no slow stretch is being timed. FPS between 0 and 20 for
		// over 3 seconds, say from 10.0 until past 13.0, calls OnAutoLowQuality once; any frame
		// outside that range resets the clock.
		if( !_autoLowQuality && _local.GameQuality!=Quality.eLow ) {
			if( PerfStats.FPS>0 && PerfStats.FPS<20 ) {
				if( _lowPerfStartTime>0 ) {
					if( Time.time-_lowPerfStartTime>3.0f ) {
						_autoLowQuality = true;
						OnAutoLowQuality();
					}
				}
				else {
					_lowPerfStartTime = Time.time;
				}
			}
			else {
				_lowPerfStartTime = 0;
			}
		}
	}

	public virtual void OnAutoLowQuality() {
		_local.GameQuality = Quality.eLow;
		// Level 0 is the first quality level in the project settings; true also applies expensive
		// changes.
		QualitySettings.SetQualityLevel(0,true);
	}

	public GameObject GetLocalSpawnPoint() {
		return null;
	}

	void OnApplicationQuit() {
	}

	/// <summary>
	/// Depth-first: a child's whole subtree is searched before its next sibling, and parent itself
	/// is never compared.
	/// </summary>
	public static Transform FindChildTransform( string name, Transform parent ) {
		for( int i=0;i<parent.childCount;i++ ) {
			Transform ch = parent.GetChild(i);
			if( ch.name==name ) return ch;
			if( ch.childCount>0 ) {
				Transform tfch = FindChildTransform(name,ch);
				if( tfch!=null ) return tfch;
			}
		}
		return null;
	}

	public void ShowOnScreenText( string text, float timeout ) {
		Debug.Log("TODO: ShowOnScreenText "+text);
	}

	public static Transform GetRootTransform( Transform tf ) {
		while( tf.parent!=null ) {
			tf = tf.parent;
		}
		return tf;
	}

	/// <summary>
	/// True when parent is child itself or any of its ancestors.
	/// </summary>
	public static bool IsParentTransform( Transform child, Transform parent ) {
		if( child==parent ) return true;
		while( child.parent!=null ) {
			child = child.parent;
			if( child==parent ) return true;
		}
		return false;
	}
	public virtual void EnableCharacter( bool enable, bool input=false ) {}
}
