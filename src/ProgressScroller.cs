using UnityEngine;

public class ProgressScroller : MonoBehaviour
{
	public float Duration = 5.0f;
	public float StepDuration = 0.25f;
	
	public int num4;

	public UILabel ActiveValue;
	public UISlider Progress;
	
	public int ProgressBegin;
	public int ProgressEnd;
	
	public int ValueBegin;
	public int ValueEnd;
	
	public bool ShowSign;
	
	private TweenScale _tws;
	private SSTools.Callback _onCompleted;
	protected int _current = 0;
	protected int _step = 0;
	protected vp_Timer _timer;
	protected bool _init = false;	

	public void Awake() {
		Init();
	}
	
	private void Init() {
		if (_init) {
			return;
		}
		
		_init = true;
		
		if (ActiveValue == null) {
			ActiveValue = GetComponent<UILabel>();
		}
		
		ActiveValue.text = string.Empty;
		_tws = ActiveValue.GetComponent<TweenScale>();
	}
	
	public void PlayProgress(SSTools.Callback completed = null) {
		Init();
		
		_onCompleted = completed;
		
		var diff = ValueEnd - ValueBegin;
		
		int plannedTicks = Mathf.RoundToInt(Duration / StepDuration);
		_tws.duration = StepDuration;
		
		// Per-tick amount, at least 1, signed as diff. With diff 100 (or -100), Duration 5 and
		// StepDuration 0.25 there are 20 ticks and a step of 5 (or -5).
		_step = Mathf.Clamp(Mathf.CeilToInt( (float)Mathf.Abs(diff) / (float)plannedTicks ), 1, int.MaxValue);
		if (diff < 0) {
			_step = -_step;
		}
		
		_current = ValueBegin;
		
		// Tick count, 20 in the example above. A zero diff skips the timer, shows the start
		// value and completes at once.
		var ticks = Mathf.CeilToInt( (float)diff / (float)_step );
		num4 = ticks;
		if (ticks == 0) {
			ActiveValue.text = (ShowSign && _current >= 0 ? "+" : string.Empty) + _current.ToString();
			if (completed != null) {
				_onCompleted = null;
				completed();
			}
		}
		else {
			// Runs OnStepCompleted num4 times, StepDuration apart, after a first delay of
			// StepDuration.
			_timer = vp_Timer.In(StepDuration, OnStepCompleted, num4, StepDuration);
		}
	}
	
	private void OnStepCompleted () {
		_current += _step;
		if (_step > 0 ? _current > ValueEnd : _current < ValueEnd) {
			_current = ValueEnd;
		}
		
		ActiveValue.text = (ShowSign && _current >= 0 ? "+" : string.Empty) + _current.ToString();
		
		UpdateProgress();
		
		_tws.ResetToBeginning();
		_tws.PlayForward();
		
		if (_current == ValueEnd && _onCompleted != null) {
			// Cleared before the call, so that a count started from the callback keeps its own.
			var completed = _onCompleted;
			_onCompleted = null;
			completed();
		}
	}
	
	public void Reset () {
		if (_timer != null) {
			_timer.Cancel();
		}
		_current = 0;
		ValueBegin = 0;
		ValueEnd = 0;
		
		ActiveValue.text = string.Empty;
		_tws.ResetToBeginning();
		if (Progress && ProgressEnd != 0) {
			Progress.value = Mathf.Clamp01( (float)(ProgressBegin + _current) / (float)ProgressEnd );
		}
	}
	
	protected virtual void UpdateProgress () { 
		if (!Progress) {
			return;
		}
		
		// A zero end would divide by zero, so the bar is left as it is.
		if (ProgressEnd == 0) {
			return;
		}
		
		Progress.value = Mathf.Clamp01( (float)(ProgressBegin + _current) / (float)ProgressEnd );
	}
}
