/*
 * Cycles signal groups so that one TrafficSet is green with its waypoints open, while every other
 * set is red with its waypoints marked Stop. OnEnable applies the current set and starts the
 * cycle. Each round waits CycleTime, blinks the green, shows yellow, then moves on to the next
 * set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class TrafficSet {
	public TrafficLight[] Lights;
	public TrafficWaypoint[] Waypoints;
}

public class TrafficManager : MonoBehaviour {
	public TrafficSet[] Sets;
	int _activeIdx;
	public float CycleTime = 10;

	void Start() {
		
	}

	void SetActiveSet() {
		if (Sets == null) {
			return;
		}
		if (_activeIdx >= Sets.Length) {
			return;
		}

		for (int i = 0; i < Sets.Length; i++) {
			TrafficSet _set = Sets[i];
			foreach (TrafficWaypoint tw in _set.Waypoints) {
				tw.Stop = i != _activeIdx;
			}
			foreach (TrafficLight light in _set.Lights) {
				if (i == _activeIdx) {
					light.SetGreen();
				} else {
					light.SetRed();
				}
			}
		}
	}

	IEnumerator TrafficCycle() {
		while (true) {
			yield return new WaitForSeconds (CycleTime);

			// Start blinking
			for (int i = 0; i < 5; i++) {
				BlinkGreen (i % 2 == 0);
				yield return new WaitForSeconds (0.3f);
			}
			
			// Turn to red
			SetLights (false, true, false);
			yield return new WaitForSeconds (0.5f);

			// Turn the next
			_activeIdx++;
			_activeIdx %= Sets.Length;

			// Red and yellow show on the incoming set for 0.5 s before SetActiveSet turns it
			// green.
			SetLights (true, true, false);

			yield return new WaitForSeconds (0.5f);

			SetActiveSet ();
		}
	}

	void BlinkGreen(bool off) {
		TrafficSet _set = Sets[_activeIdx];
		foreach (TrafficLight light in _set.Lights) {
			light.SetLights (false, false, !off);
		}
		
	}

	void SetLights(bool red, bool yellow, bool green) {
		TrafficSet _set = Sets[_activeIdx];
		foreach (TrafficLight light in _set.Lights) {
			light.SetLights (red, yellow, green);
		}
	}

	void OnEnable() {
		SetActiveSet ();

		
		StartCoroutine (TrafficCycle ());

	}

	void OnDisable() {
		// OnEnable starts the cycle again.
		StopAllCoroutines ();
	}

}
