/*
 * Saves a player's settings and one vehicle's state, overwrites them in memory, and loads them
 * back to check that every value round-trips. A second test changes the stored serial to a hash of
 * another string and expects Load to refuse the save and leave the in-memory values alone.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SaveTests
	{
		[Fact]
		public void SavedProgressComesBack()
		{
			Host.Fresh();
			GameDataProperties gdp = Host.GameData();
			LocalPlayer local = LocalPlayer.Instance();
			VehicleProperties vp = gdp.GetVehicle(1);
			local.MusicVolume = 0.7f;
			local.Gearbox = GearboxType.eManual;
			local.Traffic = false;
			local.SSensitivity = 1.5f;
			local.RainMode = 2;
			local.VehicleID = 1;
			vp.Fuel = 42.5f;
			vp.ActivePaint = 201;
			vp.Water = 300f;
			vp.SetAccessory(AccessoryType.eBullbar, 242);
			vp.CustomColor = new Color(1f, 0f, 0f);
			// Every value below is changed after Save, so each assertion after Load can only pass
			// if Load restored that value.
			local.Save(gdp);

			local.MusicVolume = 0.1f;
			local.Gearbox = GearboxType.eAutomatic;
			local.Traffic = true;
			local.SSensitivity = 1f;
			local.RainMode = 0;
			local.VehicleID = 0;
			vp.Fuel = 100f;
			vp.ActivePaint = 0;
			vp.Water = 1000f;
			vp.SetAccessory(AccessoryType.eBullbar, 0);
			vp.CustomColor = Color.white;
			PlayerPrefs.Reload();

			Assert.True(local.Load(gdp));
			Assert.Equal(0.7f, local.MusicVolume);
			Assert.Equal(GearboxType.eManual, local.Gearbox);
			Assert.False(local.Traffic);
			Assert.Equal(1.5f, local.SSensitivity);
			Assert.Equal(2, local.RainMode);
			Assert.Equal(1, local.VehicleID);
			Assert.Equal(42.5f, vp.Fuel);
			Assert.Equal(201, vp.ActivePaint);
			Assert.Equal(300f, vp.Water);
			Assert.Equal(242, vp.GetAccessory(AccessoryType.eBullbar));
			Assert.Equal(new Color(1f, 0f, 0f), vp.CustomColor);
		}

		[Fact]
		public void SaveWithWrongSerialIsRefused()
		{
			Host.Fresh();
			GameDataProperties gdp = Host.GameData();
			LocalPlayer local = LocalPlayer.Instance();
			local.MusicVolume = 0.9f;
			local.Save(gdp);
			// The serial no longer matches the saved data, so Load must fail.
			PlayerPrefs.SetString("serial", SSTools.GetBase64(SSTools.GetMD5("something else")));
			PlayerPrefs.Save();
			local.MusicVolume = 0.4f;
			PlayerPrefs.Reload();

			Assert.False(local.Load(gdp));
			// A refused load leaves the value set after the save in place.
			Assert.Equal(0.4f, local.MusicVolume);
		}
	}
}
