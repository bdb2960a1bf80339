using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Millisecond timers on unscaled time, fired from Tick (called every frame).
/// </summary>
public static class TimerScheduler
{
	private class Timer
	{
		public uint Id;
		public int Interval;
		public int Remaining;
		public double Due;
		public Action Action;
	}

	private static List<Timer> _timers = new List<Timer>();
	private static uint _nextId;

	/// <summary>
	/// Fires every ms milliseconds, repeat times in all; 0 repeats until RemoveTimer.
	/// </summary>
	public static uint AddTimer(int ms, int repeat, Action action)
	{
		Timer t = new Timer();
		t.Id = ++_nextId;
		t.Interval = ms;
		t.Remaining = repeat;
		t.Due = Now() + ms;
		t.Action = action;
		_timers.Add(t);
		return t.Id;
	}

	public static void RemoveTimer(uint id)
	{
		_timers.RemoveAll(t => t.Id == id);
	}

	public static void Tick()
	{
		double now = Now();
		foreach (Timer t in _timers.ToArray())
		{
			if (t.Due > now || !_timers.Contains(t))
			{
				continue;
			}
			if (t.Remaining > 0 && --t.Remaining == 0)
			{
				_timers.Remove(t);
			}
			t.Due += t.Interval;
			t.Action();
		}
	}

	private static double Now()
	{
		return Time.realtimeSinceStartup * 1000.0;
	}
}
