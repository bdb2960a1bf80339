/*
 * Records the world position and rotation of chosen transforms, and optionally their children,
 * every physics step, and replays any moment by interpolating stored samples. Record clears and
 * starts, Stop ends, and ShowTime poses every transform at a fraction of the recorded span.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneRecorder : MonoBehaviour
{
	public bool Recursive = true;
	class RecordSample
	{
		public Vector3 pos;
		public Quaternion rot;
		public float time;
		
		public RecordSample(Vector3 p, Quaternion r, float t)
		{
			pos = p;
			rot = r;
			time = t;
		}
	}
	
	bool _record;
	float _startTime;
	float _endTime;
	float _offset;
	
	public Transform[] Objects;
	Dictionary<Transform, List<RecordSample>> _samples;
	
	/// <summary>
	/// Built on first use; Collect uses Dictionary.Add, so a transform reached twice, directly or
	/// as a child, throws.
	/// </summary>
	Dictionary<Transform, List<RecordSample>> Samples {
		get {
			if(_samples == null)
			{
				_samples = new Dictionary<Transform, List<RecordSample>>();
				foreach(Transform t in Objects)
				{
					Collect(t);
				}
			}
			return _samples;
		}
	}
	
	public float EndTime
	{
		get { return _endTime; }
	}
	
	public float StartTime
	{
		get { return _startTime; }
	}
	
	void Collect(Transform t)
	{
		_samples.Add(t, new List<RecordSample>());
		
		if(Recursive)
		{
			for(int i = 0; i < t.childCount; ++i)
			{
				Collect(t.GetChild(i));
			}
		}
	}
	
	void FixedUpdate()
	{
		if(_record)
		{
			foreach(Transform t in Samples.Keys)
			{
				List<RecordSample> samples = Samples[t];
				// Every list gains one sample per step, keeping all lists the same length, which
				// Interpolate relies on.
				samples.Add(new RecordSample(t.position, t.rotation, Time.time));
			}
		}
	}
	
	public void Record(float offset = 0)
	{
		_record = true;
		// Backdates the start by 0.02 s, one step at the default fixed timestep, and by the offset,
		// as the first sample below, so the first sample falls at or after the start time.
		_startTime = Time.time - 0.02f - offset;
		
		foreach(Transform t in Samples.Keys)
		{
			List<RecordSample> samples = Samples[t];
			samples.Clear();
		}
		if(offset != 0)
		{
			FixedUpdate();
			// Pads with copies of one backdated sample, e.g. offset 0.1 at a 0.02 s step gives 5
			// entries.
			int steps = Mathf.RoundToInt(Mathf.Abs(offset / Time.fixedDeltaTime));
			foreach(Transform t in Samples.Keys)
			{
				List<RecordSample> samples = Samples[t];
				RecordSample sample = samples[samples.Count-1];
				sample.time -= 0.02f + offset;

				for(int i = samples.Count; i < steps; ++i)
				{
					samples.Add(new RecordSample(sample.pos, sample.rot, sample.time));
				}
			}
		}
		FixedUpdate();
		foreach(Transform t in Samples.Keys)
		{
			List<RecordSample> samples = Samples[t];
			samples[samples.Count-1].time -= 0.02f;
		}
		// Re-enables the component so FixedUpdate runs again after Stop.
		enabled = true;
		
	}
	
	public void Stop()
	{
		_record = false;
		_endTime = Time.time;
		enabled = false;
	}
	
	public void ShowTime(float time)
	{
		if(Samples.Count == 0)
			return;
		
		// time is a fraction of the span: 0.5 with 50 samples gives indices 24 and 25, blended by
		// where realTime falls between their timestamps. The component's own transform must be a
		// key, since its list sets the index.
		float realTime = _startTime + (_endTime - _startTime) * time;
		List<RecordSample> samples = Samples[transform];
		int index = (int)(samples.Count * time);
		
		index--;
		if(index < 0)
		{
			index = 0;
		}
		
		int nextIndex = index;
		if(nextIndex < samples.Count-1)
			nextIndex = index + 1;
		
		float deltaTime = samples[nextIndex].time - samples[index].time;
		
		float separationTime = 0;
		if(deltaTime > 0)
			separationTime = (realTime - samples[index].time) / (deltaTime);
		Interpolate(index, nextIndex, separationTime);
	}
	
	void Interpolate(int idx1, int idx2, float t)
	{
		foreach(Transform o in Samples.Keys)
		{
			List<RecordSample> samples = Samples[o];
			o.rotation = Quaternion.Slerp(samples[idx1].rot, samples[idx2].rot, t);
			o.position = Vector3.Lerp(samples[idx1].pos, samples[idx2].pos, t);
		}
	}
}
