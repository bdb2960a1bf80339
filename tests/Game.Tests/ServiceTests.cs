using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	// The services of the world (fuel, water, toll and ferry, car wash, help, weather, the seat), each reached by
	// driving there from the depot with the player's own commands.
	public class ServiceTests
	{
		const string FillUp = "ACHIEVEMENT_ID_FILL_UP", Hydrant = "CgkIkIvSpc8DEAIQCQ", Polished = "CgkIkIvSpc8DEAIQCg";

		static VehicleInputManager Vim => World.VIM;
		static float FuelGauge => GameMenuHelper.Instance.Fuel.fillAmount;
		static string Note => Text("Notification/Text");
		static bool Shown(string name) => GameObject.Find(name);

		// The wheel turned three quarters to the right (or left) and held for that long, then let go.
		static string[] Turn(bool right, float hold)
		{
			string s = right ? "" : "-";
			return new[] { "press Wheel 0 1", $"drag Wheel {s}1 0", $"drag Wheel {s}0.01 -1", $"drag Wheel {(right ? "-1" : "1")} 0", "wait " + hold, "release Wheel", "wait 1" };
		}

		// From the depot: south two cells, right (west) at the crossing, two cells on to the fuel station.
		static void DriveToTheFuelStation()
		{
			Run("press Accelerator", "wait 8", "release Accelerator", "wait 16.2");
			Run(Turn(true, 2.9f));
			Run("press Accelerator", "wait 8", "release Accelerator", "wait 5.3", "press Brake", "wait 2.2", "release Brake", "wait 1");
		}

		[Fact]
		public void AtTheFuelStationFuelIsBoughtWithFundsAndByAdAndAnEmptyTankCallsForHelp()
		{
			string dir = Start();
			Pumper.Fuel = 40f;
			Play(false);
			DriveToTheFuelStation();
			Assert.True(Shown("FuelBtn"));
			// The bar set at 80% buys what the tank lacks of that, at a dollar a litre.
			float liters = 80f - Vim.GetFuelLevel();
			Run("click FuelBtn", "wait 1", "send FuelAmount Set 0.8");
			Assert.Equal((liters.ToString("0.00"), "$" + liters.ToString("0.00")), (Text("BuyFuelUI/Liters"), Text("BuyFuelUI/Price")));
			Run("click FuelBuy", "wait 1");
			Assert.Equal(("Fuel added!", (5000 - Mathf.RoundToInt(liters)).ToString()), (Note, Text("Funds")));
			Assert.Equal(0.8f, FuelGauge, 3);
			Assert.Contains(FillUp, Unlocked);
			Run("click FuelBtn", "wait 1", "click FuelAds");
			Assert.Equal("20", Text("BuyFuelUI/Liters"));
			Run("click FuelAds", "send UnityCallSDK SDKCallU3D 51", "wait 1");
			Assert.Equal(5000 - Mathf.RoundToInt(liters), Local.Funds);
			Assert.Equal(1f, FuelGauge, 3);

			// The tank runs dry on the way: once the truck stands, help is offered, and an ad brings 20 litres.
			Start(dir);
			Pumper.Fuel = 0.05f;
			Play(false);
			Run("press Accelerator", "wait 8", "release Accelerator", "press Brake", "wait 2.5", "release Brake", "wait 1");
			Assert.Equal("You have no fuel, call for help!", Text("MessageUI/Message"));
			Vector3 stood = Truck;
			Run("click MessageOk", "wait 1");
			Assert.Equal("Pay $250", Text("HelpUI/HelpPay/Label"));
			Run("click HelpAd", "wait 2");
			Assert.Equal(5000, Local.Funds);
			Assert.Equal(20f, Vim.GetFuelLevel(), 1);
			Assert.Equal(0f, Vector3.Distance(stood, Truck), 1);
		}

		[Fact]
		public void AtAHydrantTheTankIsFilledKeepingTheSuppressantAndAnEmptyTankLeadsToTheDepot()
		{
			string dir = Start();
			Pumper.Water = 1600f;
			Pumper.Suppressant = 0.5f;
			Play(false);
			Run("press Accelerator", "wait 8", "release Accelerator", "wait 6", "click HydrantBtn");
			Assert.Equal(("Slow down!", 1600f), (Note, Vim.Water));
			Run("press Brake", "wait 1.5", "release Brake", "wait 2", "click HydrantBtn", "wait 2");
			Assert.Equal(("3200", 0.25f), (GameMenuHelper.Instance.WaterAmount.text, Vim.Suppressant));
			Assert.Contains(Hydrant, Unlocked);

			// Its water used up at a fire, the truck starts the next game on the way to the depot.
			Run("click ExitButton", "click QuitYes", "wait 8");
			Pumper.Water = 0f;
			Local.Save(Catalogue);
			Start(dir);
			Play(false);
			Assert.Equal(("3km", IWDestinationType.IWDestination3), (Text("RouteDistance"), IWManager.Instance.RouteTarget.type));
		}

		// West at the depot's crossing, three cells on, then right (north) into the toll road and through its free gate;
		// gives the road's gates from south to north.
		internal static IWTollGate[] DriveIntoTheTollRoad()
		{
			Run("press Accelerator", "wait 2.5", "release Accelerator", "wait 1.5");
			Run(Turn(true, 5.9f));
			Run("press Accelerator", "wait 10", "release Accelerator", "wait 13.8");
			Run(Turn(true, 1.7f));
			Run("wait 5");
			return Object.FindObjectsOfType<IWTollGate>().OrderBy(g => g.transform.localPosition.x).ToArray();
		}

		// Stopped at the toll gate.
		internal static void StopAtTheToll() => Run("wait 2", "press Brake", "wait 1.5", "release Brake", "wait 1");

		[Fact]
		public void AFreeGateOpensByItselfATollIsPaidAndAFerryGivesTheTicket()
		{
			PlayWithoutTraffic();
			IWTollGate[] gates = DriveIntoTheTollRoad();
			Assert.Equal(new[] { 0f, 0.1f, 0.2f }, gates.Select(g => g.PriceInAdValue));
			Assert.True(!gates[0].GateCollider.enabled && gates[1].GateCollider.enabled);
			Assert.False(Shown("TollBtn"));

			StopAtTheToll();
			Run("click TollBtn", "wait 1");
			Assert.Equal("Pay $25", Text("TollUI/TollPay/Label"));
			Run("click TollPay", "wait 1");
			Assert.Equal(("4975", false, false), (Text("Funds"), gates[1].GateCollider.enabled, Shown("TollBtn")));

			Run("press Accelerator", "wait 7", "release Accelerator", "press Brake", "wait 1.5", "release Brake", "wait 1", "click TollBtn", "wait 1");
			Assert.Equal("Pay $50", Text("TollUI/TollPay/Label"));
			Assert.False(Pumper.Ticket);
			Run("click TollAd", "wait 1");
			Assert.Equal((4975, false, true), (Local.Funds, gates[2].GateCollider.enabled, Pumper.Ticket));
		}

		[Fact]
		public void TheCarWashLeavesTheTruckClean()
		{
			Start();
			Play(false);
			// East at the depot's crossing, three cells on, then left (north) two cells to the car wash.
			Run("press Accelerator", "wait 2.5", "release Accelerator", "wait 2.8");
			Run(Turn(false, 6.95f));
			Run("press Accelerator", "wait 10", "release Accelerator", "wait 15.4");
			Run(Turn(false, 1.9f));
			Run("press Accelerator", "wait 6", "release Accelerator", "wait 7.4", "press Brake", "wait 2", "release Brake", "wait 1");
			Assert.True(Vim.Dirt < 1f);
			Run("click CarwashBtn", "wait 1");
			Assert.Equal("Pay $250", Text("CarwashUI/CarwashPay/Label"));
			Run("click CarwashPay", "wait 2");
			Assert.Equal(("Your vehicle is clean!", "4750", 1f, 1f), (Note, Text("Funds"), Vim.Dirt, Pumper.Dirt));
			Assert.Contains(Polished, Unlocked);
		}

		[Fact]
		public void HelpPutsTheTruckBackInItsLaneWithTwentyLitres()
		{
			Start();
			Pumper.Fuel = 30f;
			Play(false);
			// Into the next cell south, then off the road to the west.
			Run("press Accelerator", "wait 9", "release Accelerator", "press Wheel 0 1", "drag Wheel 1 0", "wait 3", "release Wheel");
			Run("press Brake", "wait 2.5", "release Brake", "click HelpButton", "wait 1");
			Assert.True(Truck.z > 20f);
			float fuel = Vim.GetFuelLevel();
			Run("click HelpPay", "wait 2");
			// The lane into the cell from the north, at its border, facing south; the origin is now that cell.
			Assert.Equal(("-172_-139", 50, 3), (IWPlayer.Instance.Cell.GetKey(), Mathf.RoundToInt(Truck.x), Mathf.RoundToInt(Truck.z)));
			Assert.Equal(0f, Vector3.Distance(Vector3.left, IWPlayer.Instance.Transf.forward), 3);
			Assert.Equal(4750, Local.Funds);
			Assert.Equal(fuel + 20f, Vim.GetFuelLevel(), 1);
		}

		[Fact]
		public void WithoutTheFundsHelpIsRefused()
		{
			string dir = Start();
			APIManager.Instance.SendRequest("/devadd/", new Dictionary<string, object> { { "vid", 0 }, { "funds", -4900 } }, null);
			Local.Save(Catalogue);
			Start(dir);
			Play(false);
			float fuel = Vim.GetFuelLevel();
			Run("click HelpButton", "wait 1", "click HelpPay", "wait 2");
			Assert.Equal(("Not enough money!", 100), (Note, Local.Funds));
			Assert.Equal(fuel, Vim.GetFuelLevel(), 2);
		}

		[Fact]
		public void TheDayRunsOrStaysAsChosenStreetLightsShineAtNightAndRainComesAndGoes()
		{
			string dir = Start();
			Play(false);
			IWClimate climate = IWClimate.Instance;
			Light lamp = Object.FindObjectOfType<IWStreetLight>().GetComponentInChildren<Light>();
			Assert.True(!climate.Night && climate.Sun.enabled && !lamp.enabled);
			// A day is 1200 s: a minute turns the sun by 18 degrees.
			Vector3 sun = climate.Sun.transform.forward;
			Wait(60);
			Assert.Equal(18f, Vector3.Angle(sun, climate.Sun.transform.forward), 0);

			Rain rain = Vim.GetComponentInChildren<Rain>();
			Assert.True(RainUntil(true), "no rain");
			Assert.True(rain.RainOutside.isPlaying);
			var colors = new List<Color>();
			for (int i = 0; i < 3; i++)
			{
				Run("click Wipers");
				colors.Add(GameMenuHelper.Instance.Wipers.defaultColor);
			}
			Assert.Equal(new[] { SSTools.darkgreen, Color.blue, Color.white }, colors);
			Assert.True(RainUntil(false), "the rain never stops");
			// A shower whose fading the view change meets dries off too.
			World.OnStartRain();
			Run("wait 2");
			World.OnStartRain();
			Run("click DriverCamera");
			Assert.True(RainUntil(false), "the windscreen stays wet");

			// Always night: the sun stays down, the street light and the headlights are on.
			Run("click ExitButton", "click QuitYes", "wait 8", "click Options", "wait 2", "click Advanced", "wait 2", "click DayNight", "click DayNight", "click Back", "wait 2", "click Back", "wait 2");
			Start(dir);
			Play(false);
			climate = IWClimate.Instance;
			sun = climate.Sun.transform.forward;
			Wait(60);
			Assert.True(climate.Night && !climate.Sun.enabled && sun == climate.Sun.transform.forward);
			Assert.True(Object.FindObjectOfType<IWStreetLight>().GetComponentInChildren<Light>().enabled);
			Assert.Equal(Color.green, GameMenuHelper.Instance.Headlights.defaultColor);
		}

		// Waits (up to the longest dry or wet spell) until the windscreen shows rain, or no more.
		static bool RainUntil(bool wet)
		{
			GameObject windscreen = Vim.GetComponentInChildren<Rain>().Windscreen;
			for (int i = 0; i < 62 && windscreen.activeSelf != wet; i++)
				Wait(10);
			return windscreen.activeSelf == wet;
		}

		// A long wait, in half-second frames.
		static void Wait(float seconds)
		{
			Player.Program.FrameTime = 0.5f;
			try
			{
				Run("wait " + seconds);
			}
			finally
			{
				Player.Program.FrameTime = 1f / 30f;
			}
		}

		[Fact]
		public void TheSeatMovesTheDriversCameraAndIsKeptWithTheVehicle()
		{
			string dir = Start();
			Play(false);
			Transform seat = Vim.DrivingCameras[0];
			Vector3 home = seat.localPosition;
			Run("click AdjustSeatBtn", "wait 1", "send SeatUpDown Set 1", "send SeatFwdBck Set 0", "send SeatLeftRight Set 0.75");
			Vector3 moved = home + new Vector3(0.15f, 0.3f, -0.3f);
			Assert.Equal(0f, Vector3.Distance(moved, seat.localPosition), 3);
			Assert.Equal(seat.localPosition, Camera.main.transform.localPosition);
			Run("click SeatContinue", "wait 1", "click ExitButton", "click QuitYes", "wait 8");

			Start(dir);
			Play(false);
			Assert.Equal(new[] { 1f, 0f, 0.75f }, Pumper.SeatPos);
			Assert.Equal(0f, Vector3.Distance(moved, Vim.DrivingCameras[0].localPosition), 3);
		}
	}
}
