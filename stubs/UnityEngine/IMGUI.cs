// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUIUtility, Event); nothing is drawn and no input events arrive.
namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		Layout = 8
	}

	public enum FocusType
	{
		Passive = 2
	}

	public class Event
	{
		public static Event current { get; set; } = new Event();

		public EventType type { get; set; } = EventType.Layout;
		public Vector2 mousePosition { get; set; }

		public EventType GetTypeForControl(int controlID) => type;
	}

	public static class GUIUtility
	{
		private static int _lastId;

		public static int hotControl { get; set; }

		public static int GetControlID(int hint, FocusType focus) => ++_lastId;
	}

	public static class GUI
	{
		public static void Label(Rect position, string text)
		{
		}

		public static void Box(Rect position, string text)
		{
		}

		// With no clicks, the selection stays as it is.
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) => selected;
	}
}
