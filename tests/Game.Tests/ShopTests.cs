/*
 * Tests for the depot, the in-app shop, fuel and suppressant refills, the rating prompt, the wash
 * offer and menu achievements, each driven through clicks and sends on the running menu. Most
 * tests start a fresh profile with Start(), which returns its directory, act through Run, then
 * call Start(dir) to check that the result was saved. AfterADrive prepares a profile that has
 * already driven: some fires are reported, and fuel and dirt are set. The Text, Unlocked and
 * Pumper helpers read the state the tests assert on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	// The depot, the shop, the refills, offers, rating and achievements, driven with the player's own commands.
	public class ShopTests
	{
		const string FirstFire = "ACHIEVEMENT_ID_FIRST_FIRE", FiveFires = "ACHIEVEMENT_ID_5_FIRES", TwoVehicles = "ACHIEVEMENT_ID_DOUBLE_FORCE";
		const string MyColor = "CgkIkIvSpc8DEAIQCw", Suppressant = "CgkIkIvSpc8DEAIQDA", AllSuppressant = "CgkIkIvSpc8DEAIQGA", Polished = "CgkIkIvSpc8DEAIQCg";

		/// <summary>
		/// Both sides are sorted with an ordinal comparer, so the checks ignore the order in which
		/// achievements were unlocked.
		/// </summary>
		static string[] Sorted(params string[] ids) => ids.OrderBy(s => s, StringComparer.Ordinal).ToArray();

		// A new profile back from a drive (the world's own /fire/ requests, then the vehicle as left), started again.
		static string AfterADrive(int fires, float fuel, float dirt)
		{
			string dir = Start();
			for (int i = 0; i < fires; i++)
				APIManager.Instance.SendRequest("/fire/", new Dictionary<string, object> { { "id", Local.ActiveProfile.ID }, { "vid", 0 }, { "time", 0 }, { "nr", 356 } }, null);
			Pumper.Fuel = fuel;
			Pumper.Dirt = dirt;
			// The fuel and dirt set just above must be saved before the restart, or the restarted
			// menu would not read them back.
			Local.Save(Catalogue);
			Start(dir);
			return dir;
		}

		[Fact]
		public void ADepotUpgradeIsBoughtAndShownInTheDepot()
		{
			string dir = Start();
			Run("click Depot", "wait 2");
			Assert.Equal(("Extinguisher Rack", "+10% burn speed", "$3000"), (Text("FurnaceLCD/Name"), Text("FurnaceLCD/Effect"), Text("DepotSheet/UI/Price")));
			Assert.False(GameObject.Find("Depot3D/ExtinguisherRack"));
			Run("click BuySell");
			// A new profile starts with $5000, and the $3000 rack leaves $2000; the button label
			// changes to Owned.
			Assert.Equal(("$2000", "Owned"), (Text("DepotSheet/UI/Funds"), Text("DepotSheet/UI/BuySell/Label")));
			Assert.True(GameObject.Find("Depot3D/ExtinguisherRack"));
			Run("click ModGrapple");
			Assert.Equal(("Requires 'Furnace'", "10 火力, $15000", "Padlock"), (Text("FurnaceLCD/Requires"), Text("DepotSheet/UI/Locked/Reason"), GameObject.Find("ModGrapple").GetComponent<UISprite>().spriteName));
			// The locked upgrade keeps its buy button disabled, so it cannot be bought without
			// 'Furnace'.
			Assert.False(GameObject.Find("DepotSheet/UI/BuySell").GetComponent<UIButton>().isEnabled);

			Start(dir);
			Assert.True(GameObject.Find("Depot3D/ExtinguisherRack"));
			Assert.False(GameObject.Find("Depot3D/Furnace"));
		}

		[Fact]
		public void TheShopShowsStorePricesAndAnUnpaidPurchaseGrantsNothing()
		{
			string dir = Start();
			Run("click Shop", "wait 2");
			Assert.Equal(("Adds $5,000 to your funds", "$0.99"), (Text("ShopSheet/UI/Description"), Text("ShopSheet/UI/Price")));
			Assert.True(GameObject.Find("Products/com.jallerel.fes.5k"));
			Run("click NextProduct");
			Assert.Equal("$1.99", Text("ShopSheet/UI/Price"));
			Assert.False(GameObject.Find("Products/com.jallerel.fes.5k"));
			Run("click BuyIAP", "wait 1");
			// The purchase never completes, so funds stay at $5000, the 12k product is not
			// recorded and no pending purchase remains.
			Assert.Equal(("$5000", false, null), (Text("ShopSheet/UI/Funds"), Local.IsIap("com.jallerel.fes.12k"), Local.GetPurchase()));
			Run("click Restore", "wait 1");
			Assert.Equal(("$5000", null), (Text("ShopSheet/UI/Funds"), Local.GetPurchase()));

			Start(dir);
			Assert.Equal("$5000", Text("Funds"));
		}

		[Fact]
		public void FuelAndSuppressantAreBoughtWithFundsAndByAd()
		{
			string dir = AfterADrive(0, 40f, 1f);
			int unlocks = 0;
			AchievementManager.Instance.UnlockCallback = a => unlocks++;
			Assert.Equal(("40%", "31%"), (Text("FuelLevel"), Text("WaterLevel")));
			Run("click BuyFuel", "wait 0.5", "send FuelAmount Set 0.8");
			// Setting the slider to 0.8 from a 40% tank asks for 40 litres at $40; buying it takes
			// funds from $5000 to $4960.
			Assert.Equal(("40", "$40"), (Text("BuyFuelUI/Liters"), Text("BuyFuelUI/Price")));
			Run("click FuelBuy", "wait 0.5");
			Assert.Equal(("80%", "$4960"), (Text("FuelLevel"), Text("Funds")));
			// By ad: the first press shows what the ad buys, the second asks the SDK, whose answer grants it.
			Run("click BuyFuel", "wait 0.5", "click FuelAds");
			// The ad's amount is fixed at 20 litres, enough to take the tank from 80% to 100%
			// without touching funds.
			Assert.Equal("20", Text("BuyFuelUI/Liters"));
			Run("click FuelAds", "send UnityCallSDK SDKCallU3D 51", "wait 0.5");
			Assert.Equal(("100%", "$4960"), (Text("FuelLevel"), Text("Funds")));

			Run("click BuyWater", "wait 0.5", "click WaterCancel", "wait 0.5", "click BuyWater", "wait 0.5", "click WaterAds");
			Assert.Equal(("160.26", "$250"), (Text("BuyWaterUI/Liters"), Text("BuyWaterUI/Price")));
			Run("click WaterAds", "send UnityCallSDK SDKCallU3D 50", "wait 0.5");
			Assert.Equal(("100%", "$4960"), (Text("WaterLevel"), Text("Funds")));
			// The ad fills the water level but adds only a little suppressant.
			Assert.Equal(0.05f, Pumper.Suppressant, 3);
			Run("click BuyWater", "wait 0.5", "send WaterAmount Set 0.5", "click WaterBuy", "wait 0.5");
			// The half-tank of suppressant costs $2246, so funds fall from $4960 to $2714.
			Assert.Equal("$2714", Text("Funds"));
			Assert.Equal(0.5f, Pumper.Suppressant, 3);
			// Suppressant unlocks once; the second purchase reports it again.
			Assert.Equal(1, unlocks);

			Start(dir);
			Assert.Equal(("100%", "100%", "$2714"), (Text("FuelLevel"), Text("WaterLevel"), Text("Funds")));
		}

		[Fact]
		public void OffersCreditAndCleanAndTheRatingCreditsOnce()
		{
			string dir = AfterADrive(5, 100f, 0.4f);
			Assert.Equal("Like the game? Please rate us and get $1250 in game funds!", Text("RateUI/Description"));
			Run("click RateOk", "wait 0.5");
			Assert.Equal("$11250", Text("Funds"));
			Assert.False(GameObject.Find("RateUI"));
			VehicleInputManager shown = MenuGameManager.Instance.GarageSheet.VIM;
			Assert.Equal(0.4f, shown.Dirt);
			Run("click OfferWash", "wait 0.5");
			Assert.Equal("View ad to get your vehicle cleaned!", Text("OfferUI/Description"));
			Run("click OfferOk", "wait 0.5");
			// The wash is paid by the ad, so both the saved dirt and the garage's vehicle return
			// to clean while funds stay at $11250.
			Assert.Equal((1f, 1f, "$11250"), (Pumper.Dirt, shown.Dirt, Text("Funds")));
			Assert.Contains(Polished, Unlocked);

			Start(dir);
			// The rating was credited once and is not asked for again.
			Assert.False(GameObject.Find("RateUI"));
			Assert.Equal(("$11250", 1f), (Text("Funds"), Pumper.Dirt));
		}

		[Fact]
		public void WithNoVehicleSelectedTheStartStillAsksForTheRating()
		{
			string dir = AfterADrive(5, 100f, 1f);
			Local.VehicleID = -1;
			Local.Save(Catalogue);
			Start(dir);
			// Even with no vehicle selected, the menu still shows the pumper and offers the
			// rating.
			Assert.Equal(("$10000", "PUMPER"), (Text("Funds"), Text("Vehicle")));
			Assert.True(GameObject.Find("RateUI"));
		}

		[Fact]
		public void MenuAchievementsUnlockByTheirRulesAndKeep()
		{
			string dir = AfterADrive(10, 100f, 1f);
			Assert.Equal(Sorted(FiveFires, FirstFire), Sorted(Unlocked));
			Run("click RateCancel", "click Garage", "wait 2", "click Paints", "wait 2.5", "click PrevPaint", "click BuySell", "click Back", "wait 2");
			Run("click Vehicles", "wait 2", "click NextVehicle", "click NextVehicle", "click NextVehicle", "click BuySell", "click Back", "wait 2", "click Back", "wait 2");
			// Buying a paint and a vehicle unlocks nothing until the next start.
			Assert.Equal(Sorted(FiveFires, FirstFire), Sorted(Unlocked));
			Run("click BuyWater", "wait 0.5", "send WaterAmount Set 1", "click WaterBuy", "wait 0.5");
			// Filling the suppressant completely unlocks both suppressant achievements at once.
			Assert.Equal(Sorted(FiveFires, FirstFire, AllSuppressant, Suppressant), Sorted(Unlocked));

			// Vehicles and colour are counted when the game introduces itself.
			Start(dir);
			Assert.Equal(Sorted(TwoVehicles, FiveFires, FirstFire, AllSuppressant, MyColor, Suppressant), Sorted(Unlocked));
			Assert.Equal(10, AchievementManager.Instance.GetIntProgress("fires"));
		}
	}
}
