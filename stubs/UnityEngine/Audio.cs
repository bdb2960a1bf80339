// Stand-in for the Unity engine: audio sources, clips, the listener and the mixer as plain state; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			_floats[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value) => _floats.TryGetValue(name, out value);
	}
}
