using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// A fresh engine and an empty save folder for each test.
	public static class Host
	{
		public static string Fresh()
		{
			string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
			EngineHost.Reset();
			Player.Scenes.Register();
			return dir;
		}

		public static GameDataProperties GameData()
		{
			GameObject go = UnityEngine.Object.Instantiate(Player.GameData.Prefab);
			go.name = "_GameData_";
			return go.GetComponent<GameDataProperties>();
		}
	}
}
