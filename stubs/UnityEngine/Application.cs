// Stand-in for the Unity engine: Application (data folder from GAME_DATA_DIR, Quit only flags the host).
using System;
using System.IO;

namespace UnityEngine
{
	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string dir = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? "./userdata");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
		public static string streamingAssetsPath => dataPath + "/StreamingAssets";
		public static bool isPlaying => true;
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		// No browser here.
		public static void OpenURL(string url)
		{
		}

		// Sends OnApplicationQuit and saves PlayerPrefs as Unity does on exit; the host sees QuitRequested and stops.
		public static void Quit()
		{
			if (EngineHost.QuitRequested)
				return;
			EngineHost.QuitRequested = true;
			EngineHost.SendToAll("OnApplicationQuit");
			PlayerPrefs.Save();
		}
	}
}
