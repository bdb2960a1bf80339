/*
 * Covers the menu scene end to end through typed commands: the welcome and first-run state, buying
 * and selling vehicles, the options sheets, the path from Play into the world, and exiting. Most
 * tests restart on the same save folder with Start(dir) to check that what changed on screen was
 * also saved, and they rely on the new profile's starting $5000.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	// The menu scene the player builds, driven with the player's own commands.
	public class MenuTests
	{
		[Fact]
		public void StartRegistersIntroducesAndComesBack()
		{
			string dir = Start();
			Assert.True(GameObject.Find("WelcomeSheet/UI"));
			// The first start has to register a profile that is saved, has a server id and reports
			// online before the menu can show server-backed funds.
			Assert.True(Local.ActiveProfile.Saved && Local.ActiveProfile.ID >= 0 && Local.Online);
			Assert.Equal("$5000", Text("Funds"));
			Assert.Equal("FIRES:0", Text("Fires"));
			Assert.Equal("PUMPER", Text("Vehicle"));
			Assert.Equal("100%", Text("FuelLevel"));
			Assert.Equal("31%", Text("WaterLevel"));
			Assert.Equal(Globals.VERSION, Text("Version"));
			// Accepting the funds offer adds $250.
			Run("click OfferFunds", "wait 0.5", "click OfferOk", "wait 0.5");
			Assert.Equal("$5250", Text("Funds"));
			int id = Local.ActiveProfile.ID;

			// Restarting on the same folder must reuse the registered profile rather than make a
			// new one.
			Start(dir);
			Assert.Equal(id, Local.ActiveProfile.ID);
			Assert.Equal("$5250", Text("Funds"));
		}

		[Fact]
		public void VehiclesAreBrowsedBoughtAndSold()
		{
			string dir = Start();
			Run("click Garage", "wait 2", "click Vehicles", "wait 2", "click NextVehicle");
			Assert.Equal("$25000", Text("Price"));
			// The next vehicle costs $25000 and funds are $5000, so $20000 is still needed and the
			// buy attempt changes nothing.
			Assert.Equal("Needed: $20000", Text("Locked/Reason"));
			Run("click BuySell");
			Assert.False(Catalogue.GetVehicle(1).Owned);
			Run("click NextVehicle");
			// This vehicle is sold only through an in-app purchase, so a buy button for that is
			// shown instead of a price gap.
			Assert.Equal("Unlocks 'Rescue' for good", Text("Locked/Reason"));
			Assert.True(GameObject.Find("BuyIAP"));
			Run("click NextVehicle", "click BuySell");
			// The third vehicle costs $4000, taking $5000 down to $1000.
			Assert.Equal("$1000", Text("Funds"));
			Assert.Equal("Owned", Text("BuySell/Label"));

			Start(dir);
			Assert.Equal(3, Local.VehicleID);
			Assert.Equal("PICKUP", Text("Vehicle"));
			// Selling through the sheet's handler gives back $2000, half the $4000 price, and
			// returns the player to vehicle 0.
			Run("click Garage", "wait 2", "click Vehicles", "wait 2", "send VehiclesSheet OnBuySellButton");
			Assert.Equal("$3000", Text("Funds"));
			Assert.Equal(0, Local.VehicleID);
		}

		[Fact]
		public void OptionsAreShownAppliedAndSavedOnLeaving()
		{
			string dir = Start();
			Run("click Options", "wait 2", "send MusicVolume Set 0.8", "send EffectsVolume Set 0.2", "click InputTilt");
			Assert.Equal(0.8f, GameObject.Find("_GameManager_").GetComponent<AudioSource>().volume);
			Assert.Equal("Steering: tilt", Text("Notification/Text"));
			Run("click QualityLow", "click GearboxManual", "click NoTraffic");
			Assert.Equal("Traffic off", Text("Notification/Text"));
			Run("click Advanced", "wait 2", "send Sensitivity Set 0.75");
			// A slider value of 0.75 is shown as 150.00% and saved as a sensitivity of 1.5.
			Assert.Equal("150.00%", Text("SensitivityValue"));
			Run("click DayNight", "click Rain", "click Shadows", "click Mirrors");
			Assert.Equal("Mirrors on", Text("Notification/Text"));
			// The first Back leaves the advanced sheet and the second leaves options, which is
			// where the settings are saved.
			Run("click Back", "wait 2", "click Back", "wait 2");
			Assert.Equal(LightShadows.Soft, GameObject.Find("MainLight").GetComponent<Light>().shadows);

			Start(dir);
			Assert.Equal((0.8f, 0.2f, InputMode.eTilt, Quality.eLow, GearboxType.eManual, false), (Local.MusicVolume, Local.SoundFxVolume, Local.InputMode, Local.GameQuality, Local.Gearbox, Local.Traffic));
			// DayNight, Rain, Shadows and Mirrors were each clicked once, so each moves from its
			// default to 1.
			Assert.Equal((1.5f, 1, 1, 1, 1), (Local.SSensitivity, Local.DayNightType, Local.RainMode, Local.ShadowMode, Local.MirrorMode));
		}

		[Fact]
		public void PlayShowsControlsThenLoadsTheWorld()
		{
			Start();
			Run("click Play", "wait 2.5");
			Assert.Equal("Steering: arrow buttons", Text("ControlsSheet/UI/Steering"));
			Run("click GearboxManual");
			Assert.Equal("Gearbox: manual", Text("GearboxType"));
			// After Next the loading scene is active within 2.2 s and the world scene replaces it
			// one second later.
			Run("click Next", "wait 2.2");
			Assert.Equal("Levelloader", SceneManager.GetActiveScene().name);
			Assert.StartsWith("Loading", Text("LevelLoader/Progress"));
			Run("wait 1");
			Assert.Equal("IW_World", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void ExitFadesTheMusicAndQuits()
		{
			Start();
			AudioSource music = GameObject.Find("_GameManager_").GetComponent<AudioSource>();
			AudioSource ambience = GameObject.Find("Ambience").GetComponent<AudioSource>();
			// The depot's sound fades to half the effects volume, and its sources take half of that.
			Assert.Equal((Local.MusicVolume, Local.SoundFxVolume / 4), (music.volume, ambience.volume));
			// Mid-fade the music is below its set volume; one more second finishes the fade and
			// requests the quit.
			Run("click Exit", "wait 1.5");
			Assert.True(music.volume < Local.MusicVolume);
			Run("wait 1");
			Assert.True(EngineHost.QuitRequested);
			Assert.Equal((0f, 0f), (music.volume, ambience.volume));
			DepotConfigurator depot = Object.FindObjectOfType<DepotConfigurator>();
			// Starting and then stopping the depot audio after the quit must leave the ambience
			// silent.
			depot.PlayAudio(true);
			depot.PlayAudio(false);
			Assert.False(ambience.isPlaying);
		}
	}
}
