/*
 * Runs a seat adjustment dialog bound to a VehicleInputManager. Show reads and applies the current
 * seat values, saves the active camera, switches to camera 0, disables the main camera script and
 * works the handbrake through ToggleHandBrake. Each slider then sends all three stored values to
 * AdjustSeat. Hide restores the camera, the camera script and the brake before it drops the
 * manager reference.
 */
using UnityEngine;
using static SSTools;

public class AdjustSeatUI : MonoBehaviour
{
	public UISlider LeftRight;
	public UISlider UpDown;
	public UISlider FwdBck;
	bool _done;
	Callback _completedCallback;
	VehicleInputManager _vim;
	float _updown;
	float _fwdbck;
	float _leftright;
	int _activeCamera;
	bool _handbrake;

	public void OnContinue(){
		if (_done) {
			return;
		}
		if (_completedCallback != null) {
			_completedCallback ();
		}
		Hide ();
	}
	public void OnReset(){
		// After Hide, _vim is cleared while the dialog fades out.
		if (_done) {
			return;
		}
		// 0.5 is the midpoint of the 0 to 1 slider range. The fields are set before the sliders,
		// so any change events from these assignments send the same values.
		_updown = 0.5f;
		_fwdbck = 0.5f;
		_leftright = 0.5f;
		LeftRight.value = _leftright;
		UpDown.value = _updown;
		FwdBck.value = _fwdbck;
		_vim.AdjustSeat (_updown, _fwdbck, _leftright);
	}
	void Hide(){
		var t=GetComponent<TweenAlpha> ();
		t.SetOnFinished(() => { gameObject.SetActive(false);});
		t.PlayReverse ();
		// Restores the camera saved by Show; this and the brake step have to run before _vim is
		// cleared.
		_vim.SetCamera (_activeCamera);
		_vim.MainCameraScript.enabled = true;
		// Toggles again only when _handbrake is false, which undoes the toggle that Show left in
		// place.
		if (!_handbrake) {
			_vim.ToggleHandBrake ();
		}
		_vim = null;
		_done = true;
	}
	public void Show(VehicleInputManager vim, Callback completed){
		_done = false;
		_vim = vim;
		_vim.GetSeatAdjustments (out _updown, out _fwdbck, out _leftright);
		_vim.AdjustSeat (_updown, _fwdbck, _leftright);

		_completedCallback = completed;
		LeftRight.value = _leftright;
		UpDown.value = _updown;
		FwdBck.value = _fwdbck;
		// Saved before the switch to camera 0 so that Hide can restore it.
		_activeCamera = _vim.GetActiveCamera ();
		_vim.SetCamera (0);
		_vim.MainCameraScript.enabled = false;
		gameObject.SetActive (true);
		var ta = GetComponent<TweenAlpha> ();
		ta.onFinished.Clear();
		ta.value = 0.0f;
		ta.PlayForward ();
		// _handbrake is the negation of the toggle's result, and a true value undoes the toggle at
		// once. If the result is the new brake state, the brake ends up on in both cases and
		// _handbrake records whether it was on before.
		_handbrake = !_vim.ToggleHandBrake ();
		if (_handbrake) {
			_vim.ToggleHandBrake ();
		}
	}
	public void OnSliderUpDown(){
		// Show sets slider values before activating, so this guard skips those change events; _vim
		// is also null after Hide, while the dialog fades out.
		if (!gameObject.activeSelf || _done) {
			return;
		}
		// Only the moved axis is read from the slider; the other two come from the stored fields.
		_updown = UIProgressBar.current.value;
		_vim.AdjustSeat (_updown, _fwdbck, _leftright);
	}
	public void OnSliderFwdBck(){
		if (!gameObject.activeSelf || _done) {
			return;
		}
		_fwdbck = UIProgressBar.current.value;
		_vim.AdjustSeat (_updown, _fwdbck, _leftright);
	}
	public void OnSliderLeftRight(){
		if (!gameObject.activeSelf || _done) {
			return;
		}
		_leftright = UIProgressBar.current.value;
		_vim.AdjustSeat (_updown, _fwdbck, _leftright);
	}
}
