// The scenes the game loads, each built from the real classes of src/ as the scene holds them.
using UnityEngine;

namespace Player
{
	public static class Scenes
	{
		public static void Register()
		{
			Store.List();
			EngineHost.RegisterScene("menu", MenuScene.Build);
			EngineHost.RegisterScene("Levelloader", MenuScene.BuildLevelLoader);
			EngineHost.RegisterScene("IW_World", WorldScene.Build);
			EngineHost.RegisterScene(WorldScene.TrafficLevel, TrafficScene.Build);
		}

		// What lives from the first scene on (DontDestroyOnLoad): the text tables and the device SDK.
		public static void Persistent()
		{
			if (!LocalizationManager.instance)
				new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
			if (!UnityCallSDK.Instance)
				new GameObject("UnityCallSDK").AddComponent<UnityCallSDK>();
		}
	}
}
