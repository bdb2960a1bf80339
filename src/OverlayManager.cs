/*
 * Runs a full-screen alpha tween as a scene transition. DoCycle plays the tween in reverse, calls
 * the caller's callback when that ends, then plays it forward and hides the overlay, calling the
 * completion callback. DoFadeOut stops after the reverse half, and DoFadeIn runs only the forward
 * half. The tween's onFinished list serves as the busy flag, so a request made while a transition
 * is still wired is dropped. The one instance is published through Instance between Awake and
 * OnDestroy.
 */
using UnityEngine;
using System.Collections;

public class OverlayManager : MonoBehaviour{
	public TweenAlpha Overlay;
	EventDelegate _fadeInEventDelegate;
	EventDelegate _fadeOutEventDelegate;
	SSTools.Callback _callback;
	SSTools.Callback _completed;
	static OverlayManager _instance;
	/// <summary>
	/// Only DoFadeOut clears this, and DoCycle sets it again; when it is false, OnFadeOutCompleted
	/// stops before the forward half.
	/// </summary>
	bool _cycle = true;

	public static OverlayManager Instance{
		get{
			return _instance;
		}
	}

	void Awake(){
		_instance = this;
	}

	void OnDestroy(){
		_instance = null;
	}

	// Use this for initialization
	void Start () {
		// The Do* methods hand these delegates to the tween, so Start must run before any
		// transition is requested.
		_fadeInEventDelegate = new EventDelegate (OnFadeInCompleted);
		_fadeOutEventDelegate = new EventDelegate (OnFadeOutCompleted);
	}
	
	void OnFadeOutCompleted(){
		if (_callback != null) {
			_callback ();
		}
		_callback = null;

		// Removing the delegate empties onFinished, which lets the next Do* call past its guard.
		Overlay.RemoveOnFinished (_fadeOutEventDelegate);
		if (!_cycle) {
			return;
		}
		Overlay.SetOnFinished (_fadeInEventDelegate);
		StartCoroutine (StartFadeIn ());
	}

	/// <summary>
	/// The forward half starts one frame late, at end of frame.
	/// </summary>
	IEnumerator StartFadeIn(){
		// need to wait to ensure game has paused.
		yield return new WaitForEndOfFrame ();
		Overlay.PlayForward ();
	}

	void OnFadeInCompleted(){
		if (_completed != null) {
			_completed ();
		}
		Overlay.RemoveOnFinished (_fadeInEventDelegate);
		// Deactivating the overlay here is what makes IsPlaying report false again.
		Overlay.gameObject.SetActive (false);
	}
	
	public void DoCycle(SSTools.Callback c, SSTools.Callback compl = null){
		if (Overlay.onFinished.Count > 0) {
			return;
		}

		_cycle = true;
		_callback = c;
		_completed = compl;
		Overlay.value = 0f;
		Overlay.enabled = true;
		Overlay.gameObject.SetActive (true);
		Overlay.SetOnFinished (_fadeOutEventDelegate);
		Overlay.PlayReverse ();
	}

	public void DoFadeIn(SSTools.Callback compl=null){
		if (Overlay.onFinished.Count > 0) {
			return;
		}

		_callback = null;
		_completed = compl;
		Overlay.gameObject.SetActive (true);
		Overlay.enabled = true;
		Overlay.value = 1f;
		Overlay.SetOnFinished (_fadeInEventDelegate);
		Overlay.PlayForward ();
	}

	public void DoFadeOut(SSTools.Callback c){
		if (Overlay.onFinished.Count > 0) {
			return;
		}

		_cycle = false;
		_callback = c;
		Overlay.value = 0f;
		Overlay.enabled = true;
		Overlay.gameObject.SetActive (true);
		Overlay.SetOnFinished (_fadeOutEventDelegate);
		Overlay.PlayReverse ();
	}

	public void SetBlack(){
		Overlay.gameObject.SetActive (true);
		Overlay.value = 1f;
	}

	/// <summary>
	/// True from any Do* call or SetBlack until a forward fade finishes.
	/// </summary>
	public bool IsPlaying(){
		return Overlay.gameObject.activeSelf;
	}

	public void SetText(string text){
		// Passing true also finds a label on an inactive child.
		UILabel lbl = Overlay.GetComponentInChildren<UILabel> (true);
		if (lbl) {
			lbl.text = text;
		}
	}
}
