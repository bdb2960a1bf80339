using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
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

		// A program start on the save folder dir (a new one when null) in the scene, run for seconds (up to the welcome sheet); gives the folder.
		public static string Start(string dir = null, float seconds = 2.5f, string scene = "menu")
		{
			if (dir == null)
				dir = Fresh();
			else
			{
				EngineHost.Reset();
				Player.Scenes.Register();
			}
			foreach (Type t in new[] { typeof(LocalPlayer), typeof(APIManager), typeof(AchievementManager), typeof(IAPManager) })
				t.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			WelcomeSheet.gbFirstTime = true;
			SceneManager.LoadScene(scene);
			Run(FormattableString.Invariant($"wait {seconds}"));
			return dir;
		}

		// From the menu into the world: Play (and Next on the controls sheet shown before the first fire), then
		// the loading and the world's own load, until the truck stands there; without traffic, as TrafficOff.
		public static void Play(bool traffic = true)
		{
			if (!traffic)
				TrafficOff();
			Run("click Play", "wait 2.5");
			if (GameObject.Find("ControlsSheet/UI"))
				Run("click Next");
			Run("wait 4");
			Assert.True(IWPlayer.Instance, "no truck in the world");
		}

		// The options' NoTraffic toggle turned on (it is saved), so that no random car changes a drive.
		public static void TrafficOff()
		{
			if (Local.Traffic)
				Run("click Options", "wait 2", "click NoTraffic", "click Back", "wait 2");
		}

		// A new game with traffic off (the options' NoTraffic toggle), played into the world.
		public static void PlayWithoutTraffic()
		{
			Start();
			Play(false);
		}

		public static IWGameManager World => (IWGameManager)GameManager.Instance();
		public static Vector3 Truck => IWPlayer.Instance.Transf.position;

		// Each line as the player runs a typed command, then a frame.
		public static void Run(params string[] lines)
		{
			foreach (string line in lines)
			{
				Player.Program.Run(line);
				EngineHost.Step(Player.Program.FrameTime);
			}
		}

		public static string Text(string name)
		{
			GameObject go = GameObject.Find(name);
			Assert.True(go, name + " is not shown");
			UILabel label = go.GetComponent<UILabel>();
			if (label)
				return label.text;
			TMPro.TMP_Text tmp = go.GetComponent<TMPro.TMP_Text>();
			return tmp ? tmp.text : go.GetComponent<UnityEngine.UI.Text>().text;
		}

		public static LocalPlayer Local => LocalPlayer.Instance();
		public static GameDataProperties Catalogue => UnityEngine.Object.FindObjectOfType<GameDataProperties>();
		public static VehicleProperties Pumper => Catalogue.GetVehicle(0);

		// The unlocked achievement ids, in the order they were unlocked.
		public static string[] Unlocked => (AchievementManager.Instance.Serialize()["unlocked"] as IList ?? new string[0]).Cast<string>().ToArray();
	}
}
