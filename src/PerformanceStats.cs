/*
 * Samples frame rate roughly once per second and writes it to a label. It keeps the lowest and
 * highest samples and reports an average since Start.
 */
using UnityEngine;

public class PerformanceStats : MonoBehaviour{
	public bool ShowStats;
	public UILabel StatsLabel;

	float _fps;
	/// <summary>
	/// Starts high so the first real sample becomes the low.
	/// </summary>
	float _lowfps = 10000;
	float _highfps;
	float _startTime;
	int _startFrames;
	int _lastFrameCount;
	float _lastSecond;

	UILabel _label;

	public float FPS{
		get{
			return _fps;
		}
	}

	public float Lowfps{
		get{
			return _lowfps;
		}
	}

	public float Highfps{
		get{
			return _highfps;
		}
	}

	public float Averagefps{
		get{
			return (Time.frameCount - _startFrames) / (Time.realtimeSinceStartup - _startTime);
		}
	}

	public float Duration{
		get{
			return (Time.realtimeSinceStartup - _startTime);
		}
	}

	// Use this for initialization
	void Start () {
		// The first sampling window ends four seconds after level load.
		_lastSecond = Time.timeSinceLevelLoad + 4;
		_startTime = Time.realtimeSinceStartup;
		_startFrames = Time.frameCount;

		_label = StatsLabel;
	}

	void OnEnable (){
		if (StatsLabel != null) {
			StatsLabel.gameObject.SetActive (true);
		}
	}

	void OnDisable (){
		if (StatsLabel != null) {
			StatsLabel.gameObject.SetActive (false);
		}
	}

	// Update is called once per frame
	void Update () {
		// Rounded to one decimal; for example, 61 frames over 1.02 s gives 59.8.
		if (Time.timeSinceLevelLoad - _lastSecond >= 1.0f) {
			_fps = (float)System.Math.Round( (Time.frameCount - _lastFrameCount) / (Time.timeSinceLevelLoad - _lastSecond), 1);
			// The first window measures from frame zero, so its value is discarded and it only
			// sets the baseline.
			if (_lastFrameCount == 0) {
				_fps = 0;
				_lastFrameCount = Time.frameCount;
				_lastSecond = Time.timeSinceLevelLoad;
				return;
			}
			_lastFrameCount = Time.frameCount;
			_lastSecond = Time.timeSinceLevelLoad;

			if (_fps > _highfps) {
				_highfps = _fps;
			}

			if (_fps < _lowfps) {
				_lowfps = _fps;
			}

			if (ShowStats) {
				// The FPS line shows current, low and high in that order.
				_label.text = "FES " + Globals.VERSION + "\nFPS " + _fps.ToString () + " | " + _lowfps.ToString () + " | " + _highfps.ToString ();
			} else {
				_label.text = "FES " + Globals.VERSION;
			}
		}
	}
}
