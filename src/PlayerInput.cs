/*
 * Base class for on-screen driving controls. Subclasses supply GetInput, while the base wires the
 * horn, indicator and gear buttons to callbacks the owner binds. SetGearbox picks which gearbox
 * panel is active and stores the drivetrain; SetGear does nothing until it has been called. Panel
 * 1 is semi-automatic. Panel 2 shows a five-button window over the forward gears, plus reverse at
 * Gears[5], and the window slides two gears at a time. Gear requests go out through GearboxAction
 * as an object array: an explicit-gear flag, then a direction or an absolute gear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class PlayerInput : MonoBehaviour {
	public GameObject DirLeft;
	public GameObject DirRight;
	public GameObject Horn;
	public GameObject[] Gearboxes;
	public GameObject[] Gears;
	public GameObject SemiautoDrive;
	public GameObject SemiautoReverse;

	/// <summary>
	/// Stays -1 until the first forward or reverse gear is set. Neutral never changes it.
	/// </summary>
	int _gear = -1;
	/// <summary>
	/// Gear offset from first shown on Gears[0]. It stays even and moves in steps of two.
	/// </summary>
	int _uigearstart;
	int _maxgears;
	/// <summary>
	/// -1 means idle, a positive value is the time the warning fires, and 0 means the warning is
	/// running.
	/// </summary>
	float _clutchWarningTime = -1;
	protected SSTools.Callback _doorsAction;
	protected SSTools.Callback _DirLeftAction;
	protected SSTools.Callback _DirRightAction;
	protected SSTools.CallbackArg _HornAction;
	protected SSTools.CallbackArg _GearboxAction;
	protected LocalPlayer _local;
	Drivetrain _drivetrain;

	public int Gear{
		get{
			return _gear;
		}
	}

	public SSTools.CallbackArg GearboxAction{
		get{ 
			return _GearboxAction;
		}
		set{
			_GearboxAction = value;
		}
	}

	// Use this for initialization
	protected virtual void Start () {
		if (Horn != null) {
			UIEventListener l = UIEventListener.Get (Horn);
			l.onPress += OnHornPress;
		}

		_local = LocalPlayer.Instance ();
	}

	// Update is called once per frame
	protected virtual void Update () {
		// Only the manual box shows the numbered gear buttons that the warning blinks.
		if (_drivetrain != null && Gearboxes != null && Gearboxes [2].activeSelf && _gear > _drivetrain.first && _drivetrain.burnClutch) {
			// The clutch condition must hold for a full second before the warning blinks. Any
			// break resets it.
			if (_clutchWarningTime == -1) {
				_clutchWarningTime = Time.time + 1;
			} else if (_clutchWarningTime > 0 && _clutchWarningTime < Time.time) {
				_clutchWarningTime = 0;
				StartCoroutine (ShowClutchWarning (_gear));
			}
		} else {
			_clutchWarningTime = -1;
		}
	}

	protected virtual void OnEnable(){
	}

	protected virtual void OnDisable(){
	}
		
	/// <summary>
	/// Blinks the gear's label red and green ten times at 0.1 s each, then waits 0.5 s before
	/// another warning can start. A gear change stops it early.
	/// </summary>
	IEnumerator ShowClutchWarning(int gear){
		// For example, with first 2, gear 5 and window start 2, gearidx is 3 and the label is on
		// Gears[1].
		int gearidx = gear - _drivetrain.first;
		int uigear = gearidx - _uigearstart;
		UILabel lbl = Gears [uigear].GetComponentInChildren<UILabel> ();

		for (int i = 0; i < 10; ++i) {
			if (_gear != gear) {
				_clutchWarningTime = -1;
				yield break;
			}

			lbl.color = (i % 2 != 1 ? Color.red : Color.green);
			yield return new WaitForSeconds (0.1f);
		}

		yield return new WaitForSeconds (0.5f);
		_clutchWarningTime = -1;
	}

	void OnHornPress(GameObject go, bool state){
		if (_HornAction != null) {
			_HornAction (state);
		}
	}

	public virtual void BindCallbacks(SSTools.Callback dirleft, SSTools.Callback dirright, SSTools.CallbackArg horn){
		_DirLeftAction = dirleft;
		_DirRightAction = dirright;
		_HornAction = horn;
	}

	/// <summary>
	/// Drive sends {false, 1} and reverse sends {false, -1}. OnGear sends {true, absolute gear}.
	/// </summary>
	public void OnDrive(){
		if (_GearboxAction != null) {
			_GearboxAction (new object[]{false, 1});
		}
	}

	public void OnReverse(){
		if (_GearboxAction != null) {
			_GearboxAction (new object[]{false, -1});
		}
	}

	public void OnGear(){
		Tag tag = UIButton.current.GetComponent<Tag> ();
		if (tag != null && _GearboxAction != null) {
			// A negative tag marks the reverse button. Otherwise the tag holds the offset from
			// first that UpdateGears stored.
			if (tag.IntValue < 0) {
				_GearboxAction (new object[]{true, _drivetrain.firstReverse});
			} else {
				_GearboxAction (new object[]{true, tag.IntValue + _drivetrain.first});
			}
		}
	}

	public void SetGearbox(int box, Drivetrain drive){
		_drivetrain = drive;

		if (Gearboxes == null) {
			return;
		}
			

		// Only the panel at index box stays active. Null entries are skipped.
		for (int i = 0; i < Gearboxes.Length; ++i) {
			if (Gearboxes [i] != null) {
				Gearboxes [i].SetActive (i == box);
			}
		}

		// Positive ratios count as forward gears and bound the numbered window.
		_maxgears = 0;
		foreach(float r in drive.gearRatios) {
			if (r > 0) {
				_maxgears++;
			}
		}

		if (box == 2) {
			UpdateGears (_drivetrain.first);
		}
	}

	public void SetGear(int gear){
		if (_drivetrain == null) {
			return;
		}

		// Neutral, a missing drivetrain and missing panels all leave _gear unchanged.
		if (gear == _drivetrain.neutral) {
			// No gear for neutral.
			return;
		}
			
		if (Gearboxes == null) {
			// no gearbox display
			return;
		}

		if (Gearboxes [1].activeSelf) {
			// Semiauto
			if (gear == _drivetrain.firstReverse) {
				EnableGearObject (SemiautoDrive, false);
				EnableGearObject (SemiautoReverse, true);
			} else {
				EnableGearObject (SemiautoDrive, true);
				EnableGearObject (SemiautoReverse, false);
				if (gear > _drivetrain.first) {
					// Higher gears show their number counted from first, so with first 2, gear 4
					// shows "D3".
					SemiautoDrive.GetComponentInChildren<UILabel> ().text = "D" + (gear - _drivetrain.first + 1).ToString ();
				} else {
					SemiautoDrive.GetComponentInChildren<UILabel> ().text = "D";
				}
			}
			_gear = gear;
		} else if (Gearboxes [2].activeSelf) {
			// Computed from the previous gear before _gear changes, so that gear's button can be
			// switched off.
			int uigear = _gear - _drivetrain.first - _uigearstart;
			if (gear == _drivetrain.firstReverse) {
				// reverse
				if (_gear >= _drivetrain.first) {
					EnableGearObject (Gears [uigear], false);
				}
				// Reverse moves the window back to the start.
				_uigearstart = 0;
				UpdateGears (_drivetrain.first);
				EnableGearObject (Gears [0], false);
				EnableGearObject (Gears [5], true);
				_gear = gear;
				return;
			}

			// If we are going from a negative uigear to positive
			int gearidx = gear - _drivetrain.first; 
			int newuigear = gearidx - _uigearstart;
			// Gears below first, other than reverse, are ignored.
			if (gearidx < 0) {
				return;
			}

			if (newuigear < 0) {
				// reset to first gear.
				_uigearstart = 0;
				UpdateGears (gear);
			}

			// The window moves two gears at a time, so the new gear and the window start are compared
			// by pair.
			int gearpair = gearidx / 2;
			int startpair = _uigearstart / 2;

			// The window covers three pairs. Selecting a gear in the last pair slides it forward
			// two gears if more exist; selecting one in the first pair slides it back. For
			// example, with 8 gears and start 0, gearidx 4 moves the start to 2, and the buttons
			// show 3 to 7.
			int thirdpair = startpair + 2;

			// Turns off the previous gear's button, using Gears[5] for reverse.
			if (_gear >= 0) {
				if (_gear == _drivetrain.firstReverse) {
					EnableGearObject (Gears [5], false);
				} else {
					EnableGearObject (Gears [uigear], false);
				}
			}
			_gear = gear;

			if (gearpair == thirdpair) {
				// shift down
				if (gearidx < _maxgears && (_uigearstart + 5) < _maxgears) {
					_uigearstart += 2;
					UpdateGears (_gear);
				}
			} else if (gearpair == startpair) {
				// shift up
				if (gearidx > 0 && _uigearstart > 0) {
					_uigearstart -= 2;
					UpdateGears (_gear);
				}
			}

			newuigear = gearidx - _uigearstart;
			EnableGearObject (Gears [newuigear], true);
		} else {
			_gear = gear;
		}
	}

	/// <summary>
	/// Numbers every button except the last from the window start. Buttons past the gear count are
	/// blanked and lose their colliders. The button for the given gear and the reverse button are
	/// highlighted as they apply.
	/// </summary>
	void UpdateGears(int gear){
		int absgear = gear - _drivetrain.first - _uigearstart;
		for (int i = 0; i < Gears.Length - 1; ++i) {
			GameObject go = Gears [i];
			UILabel lbl = go.GetComponentInChildren<UILabel> ();
			Tag tag = go.GetComponent<Tag>();
			if (_uigearstart + i < _maxgears) {
				lbl.text = (_uigearstart + i + 1).ToString();
				tag.IntValue = _uigearstart + i;
				EnableGearObject (go, absgear == i);
				go.GetComponent<Collider>().enabled = true;
			} else {
				lbl.text = string.Empty;
				tag.IntValue = 0;
				EnableGearObject (go, false);
				go.GetComponent<Collider>().enabled = false;
			}
		}
		EnableGearObject (Gears [5], (gear == _drivetrain.firstReverse));
	}

	/// <summary>
	/// A selected button gets a green label and the "Gear_Knob" sprite; an unselected one gets a
	/// white label and "Empty".
	/// </summary>
	void EnableGearObject(GameObject go, bool enable){
		go.GetComponentInChildren<UILabel> ().color = enable == false ? Color.white : Color.green;
		UIButton btn = go.GetComponent<UIButton> ();
		btn.normalSprite = enable == false ? "Empty" : "Gear_Knob";
	}

	public void ShowDirections(bool show){
		if (DirRight) {
			DirRight.SetActive (show);
		}
		if (DirLeft) {
			DirLeft.SetActive (show);
		}
	}

	public void ShowHorn(bool show){
		if (Horn) {
			Horn.SetActive (show);
		}
	}

	public void OnDirLeft(){
		if (_DirLeftAction != null) {
			_DirLeftAction ();
		}
	}

	public void OnDirRight(){
		if (_DirRightAction != null) {
			_DirRightAction ();
		}
	}

	public abstract void GetInput (out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput);

	public virtual void Show(bool show){
		gameObject.SetActive (show);
	}

	/// <summary>
	/// A light turns green only when its side flag and on are both true. Hidden lights are left
	/// untouched.
	/// </summary>
	public void SetDirLights (bool left, bool right, bool on) {
		if (DirLeft != null && DirLeft.activeSelf) {
			if (left) {
				if (on) {
					DirLeft.GetComponent<UISprite> ().color = Color.green;
				} else {
					DirLeft.GetComponent<UISprite> ().color = Color.white;
				}
			} else {
				DirLeft.GetComponent<UISprite> ().color = Color.white;
			}
		}

		if (DirRight != null && DirRight.activeSelf) {
			if (right) {
				if (on) {
					DirRight.GetComponent<UISprite> ().color = Color.green;
				} else {
					DirRight.GetComponent<UISprite> ().color = Color.white;
				}
			} else {
				DirRight.GetComponent<UISprite> ().color = Color.white;
			}
		}
	}
}
