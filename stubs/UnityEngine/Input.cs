// Stand-in for the Unity engine: Input, fed by the host (keys for one frame, axes until changed, the joysticks it connects); no touches.
using System.Collections.Generic;

namespace UnityEngine
{
	// The keys the game reads, and those a player commonly names.
	public enum KeyCode
	{
		Return = 13,
		Escape = 27,
		Space = 32,
		A = 97,
		D = 100,
		H = 104,
		L = 108,
		M = 109,
		N = 110,
		Q = 113,
		S = 115,
		W = 119,
		X = 120,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		private static HashSet<KeyCode> _queued = new HashSet<KeyCode>();
		private static HashSet<KeyCode> _down = new HashSet<KeyCode>();
		private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
		private static readonly Touch[] _touches = new Touch[0];
		private static readonly List<string> _joysticks = new List<string>();

		/// <summary>The key is down during the next frame (GetKeyDown and GetKey).</summary>
		public static void SetKeyDown(KeyCode key) => _queued.Add(key);

		/// <summary>HOST ONLY: a joystick is connected under that name.</summary>
		public static void ConnectJoystick(string name) => _joysticks.Add(name);

		/// <summary>GetAxis returns value until changed.</summary>
		public static void SetAxis(string axisName, float value) => _axes[axisName] = value;

		public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
		public static bool GetKey(KeyCode key) => _down.Contains(key);
		public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out float v) ? v : 0f;
		public static string[] GetJoystickNames() => _joysticks.ToArray();
		public static int touchCount => _touches.Length;
		public static Touch[] touches => (Touch[])_touches.Clone();

		internal static void BeginFrame()
		{
			_down = _queued;
			_queued = new HashSet<KeyCode>();
		}

		internal static void Clear()
		{
			_queued.Clear();
			_down.Clear();
			_axes.Clear();
			_joysticks.Clear();
		}
	}
}
