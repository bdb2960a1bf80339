/*
 * Tests the world scene end to end. Each test starts the game through the Host helpers and plays
 * it with scripted commands such as clicks, presses and waits. It then checks the truck's
 * position, the streamed cells, the UI text and the state kept in Pumper. Some tests call Start
 * again with the directory the first Start returned, so quitting or parking carries into the next
 * game. Others build a bare scene with Fresh and add components by hand.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	// The world scene, reached from the menu and driven with the player's own commands.
	public class WorldTests
	{
		/// <summary>
		/// Keys of the IWCell objects now in the scene, sorted, so the Contains checks show which
		/// cells are streamed in.
		/// </summary>
		static string[] Loaded => Object.FindObjectsOfType<IWCell>().Select(c => c.GetKey()).OrderBy(k => k).ToArray();

		[Fact]
		public void ANewGameStartsInTheDepotAndStreamsTheCellsAround()
		{
			Start();
			TrafficOff();
			Run("click Play", "wait 2.5", "click Next", "wait 2.6");
			Assert.StartsWith("Loading the world ", Text("Overlay/Text"));
			Run("wait 1.5");
			Assert.Equal("", Text("Overlay/Text"));
			AtTheDepot();
			Assert.True(GameObject.Find("DepotBtn"));
			Assert.Equal(("5000", "1000"), (Text("Funds"), GameMenuHelper.Instance.WaterAmount.text));
			Assert.InRange(GameMenuHelper.Instance.Fuel.fillAmount, 0.99f, 1f);
			Assert.Contains("-172_-137", Loaded);

			// Eleven seconds of throttle move the truck from cell -172_-137 into -172_-139. Eight
			// seconds later the cell two further ahead is loaded and the starting one is dropped.
			Run("press Accelerator", "wait 11", "release Accelerator");
			Assert.True(int.Parse(Text("Speed")) > 30);
			Assert.Equal("-172_-139", GameMenuHelper.Instance.Debug.text);
			Assert.False(GameObject.Find("DepotBtn"));
			Run("wait 8");
			Assert.Contains("-172_-141", Loaded);
			Assert.DoesNotContain("-172_-137", Loaded);
		}

		[Fact]
		public void QuittingSavesWhereTheTruckStandsAndTheNextGameStartsThere()
		{
			string dir = Start();
			Play(false);
			Run("press Accelerator", "wait 12", "release Accelerator", "press Brake", "wait 6");
			// Truck plus 108 on x: with the truck at x = 10 this gives 118. The next game must put
			// the truck within 2 units of this point.
			Vector3 left = Truck - new Vector3(-108f, 0f, 0f);
			Run("click ExitButton");
			// The exit dialog pauses the game until QuitYes is clicked.
			Assert.Equal(0f, Time.timeScale);
			Run("click QuitYes", "wait 8");
			Assert.Equal("menu", SceneManager.GetActiveScene().name);
			Assert.Equal((false, "-172_-139 IWNorth"), (Pumper.InDepot, Pumper.SpawnCell));
			Assert.True(Pumper.Mileage > 0 && Pumper.Fuel < 100f);

			Start(dir);
			Play(false);
			Assert.InRange(Vector3.Distance(left, Truck), 0f, 2f);
		}

		[Fact]
		public void TheDepotButtonParksTheTruckInTheDepot()
		{
			string dir = Start();
			Play(false);
			Run("click ExitButton", "click QuitYes", "wait 8");
			Assert.False(Pumper.InDepot);

			Start(dir);
			Play(false);
			Run("click DepotBtn", "wait 8");
			// Parking returns to the menu with InDepot set and State emptied, so the following
			// game starts at the depot again.
			Assert.Equal(("menu", true, 0), (SceneManager.GetActiveScene().name, Pumper.InDepot, Pumper.State.Count));

			Start(dir);
			Play(false);
			AtTheDepot();
		}

		[Fact]
		public void EachTextOfTheWorldRendersIntoATextureOfItsOwn()
		{
			Fresh();
			GameObject go = new GameObject("TextManager");
			IWTextManager tm = go.AddComponent<IWTextManager>();
			(tm.TextLabel, tm.TextCamera) = (go.AddComponent<UILabel>(), go.AddComponent<Camera>());
			Material mat = new Material((Shader)null) { mainTexture = new Texture2D(256, 64) };
			IWText[] texts = new[] { "Depot", "Garage" }.Select(t =>
			{
				IWText text = new GameObject(t, typeof(MeshRenderer)).AddComponent<IWText>();
				text.BaseMaterial = mat;
				text.DeSerializeCustom(new List<object> { t, 24, new List<object> { 0.0, 0.0, 0.0, 1.0 }, 1.0 });
				return text;
			}).ToArray();
			Run("wait 0.2");
			// Both texts share one material, so distinct main textures afterwards show that each
			// text rendered its own.
			Assert.True(texts[0].Mat.mainTexture && texts[0].Mat.mainTexture != texts[1].Mat.mainTexture);
		}

		[Fact]
		public void ASubLevelNamedWithoutExtensionLoadsItsOwnCells()
		{
			Fresh();
			string file = Path.Combine(System.AppContext.BaseDirectory, "Resources", "withsublevel.json");
			// Cells is empty, so the expected cell -171_-137 can only come from the sub level
			// named map.
			File.WriteAllText(file, "{\"Cells\": {}, \"SubLevels\": [{\"name\": \"map\", \"attach\": [1, 0], \"anchor\": [0, 0]}]}");
			try
			{
				GameObject go = new GameObject("World");
				// Components added to an inactive object get no Awake, so LoadWorld runs only
				// after SavePath and LevelMaterials are set.
				go.SetActive(false);
				IWManager iw = go.AddComponent<IWManager>();
				(iw.SavePath, iw.LevelMaterials) = ("withsublevel.iw", new IWLevelMaterial[0]);
				iw.LoadWorld(iw.SavePath);
				Assert.Contains("-171_-137", iw.Cells.Keys);
			}
			finally
			{
				File.Delete(file);
			}
		}

		// On the southbound lane by the depot, where its Spawn stands.
		static void AtTheDepot()
		{
			Assert.InRange(Truck.x, 30f, 35f);
			// Equal to two decimal places.
			Assert.Equal(3f, Truck.z, 2);
		}

		[Fact]
		public void ALowFrameRateDropsAHigherQualityToLow()
		{
			PlayWithoutTraffic();
			Assert.Equal(260f, World.MainCamera.farClipPlane);
			// A frame time of 0.1 s is about 10 frames per second. The finally block restores 1/30
			// so later tests run at normal speed.
			Player.Program.FrameTime = 0.1f;
			try
			{
				Run("wait 8");
			}
			finally
			{
				Player.Program.FrameTime = 1f / 30f;
			}
			Assert.Equal((Quality.eLow, 125f, LightShadows.None), (Local.GameQuality, World.MainCamera.farClipPlane, World.DirectionalLight.shadows));
		}
	}
}
