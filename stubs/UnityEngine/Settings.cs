// Stand-in for the Unity engine: Screen as plain state, and QualitySettings.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public static class QualitySettings
	{
		// Nothing is drawn, so the level changes nothing.
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
		}
	}
}
