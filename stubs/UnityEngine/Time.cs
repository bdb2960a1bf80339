// Stand-in for the Unity engine: Time, advanced by EngineHost.Step.
namespace UnityEngine
{
	public static class Time
	{
		private static float _time, _deltaTime, _unscaledTime, _unscaledDeltaTime, _fixedTime, _realtime, _levelLoadTime;
		private static bool _inFixed;
		private static float _timeScale = 1f;

		public static float time => _inFixed ? _fixedTime : _time;
		public static float deltaTime => _inFixed ? fixedDeltaTime : _deltaTime;
		public static float unscaledTime => _unscaledTime;
		public static float unscaledDeltaTime => _unscaledDeltaTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float realtimeSinceStartup => _realtime;
		public static float timeSinceLevelLoad => time - _levelLoadTime;
		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get => _timeScale;
			set => _timeScale = value < 0f ? 0f : value;
		}

		internal static void BeginFrame(float dt)
		{
			frameCount++;
			_unscaledDeltaTime = dt;
			_unscaledTime += dt;
			// Real time here is the sum of frame steps, not the wall clock that Unity's
			// realtimeSinceStartup reads.
			_realtime += dt;
			_deltaTime = dt * _timeScale;
			_time += _deltaTime;
		}

		internal static void BeginFixed()
		{
			_inFixed = true;
			_fixedTime += fixedDeltaTime;
		}

		internal static void EndFixed() => _inFixed = false;

		internal static void LevelLoaded() => _levelLoadTime = _time;

		internal static void Clear()
		{
			_time = _deltaTime = _unscaledTime = _unscaledDeltaTime = _fixedTime = _realtime = _levelLoadTime = 0f;
			_inFixed = false;
			_timeScale = 1f;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 1f / 3f;
			frameCount = 0;
		}
	}
}
