/*
 * Drives the garage's paint, wheel, accessory and pump sheets through the player's typed clicks
 * and checks both the on-screen preview and what a purchase leaves behind. Each test starts on a
 * fresh save folder from the Host helpers, walks the sheets, buys something, then restarts on the
 * same folder to show that only bought items persist. The static helpers read the vehicle the
 * garage sheet currently shows, so they only work once a sheet is open.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	// The garage's customising sheets, driven with the player's own commands.
	public class GarageTests
	{
		static VehicleInputManager Shown => MenuGameManager.Instance.GarageSheet.VIM;
		/// <summary>
		/// The name of the body's first material identifies the paint being shown: "Factory", a
		/// catalogue paint, or "Custom" for a mixed colour.
		/// </summary>
		static Material Body => Shown.PaintTargets[0].sharedMaterials[0];
		static string WheelMesh => Shown.GetComponent<Axles>().frontAxle.wheels[0].model.GetComponentInChildren<MeshFilter>().mesh.name;
		/// <summary>
		/// First throws if no accessory has this name, so a renamed accessory fails the test loudly
		/// rather than reading as not fitted.
		/// </summary>
		static bool Fitted(string name) => Shown.Accessories.First(a => a.Name == name).gameObject.activeSelf;

		[Fact]
		public void PaintsArePreviewedBoughtAndMixed()
		{
			string dir = Start();
			Run("click Garage", "wait 2", "click Paints", "wait 2.5");
			Assert.Equal("Factory", Body.name);
			Run("click NextPaint");
			Assert.Equal("White", Body.name);
			Assert.Equal("$1500", Text("Price"));
			Run("click BuySell");
			// Funds start at $5000, so buying White at $1500 leaves $3500, and the paint becomes
			// the vehicle's active one.
			Assert.Equal(("$3500", 101, true), (Text("PaintsSheet/UI/Funds"), Pumper.ActivePaint, Local.IsItem(101)));
			// Two steps back from White reach the mixer, whose sliders set each channel directly.
			Run("click PrevPaint", "click PrevPaint", "send Red Set 0.2", "send Green Set 0.4", "send Blue Set 0.9");
			Color mixed = new Color(0.2f, 0.4f, 0.9f);
			Assert.Equal(("Custom", mixed), (Body.name, Body.color));
			Run("click BuySell");
			// The mixed colour costs $2500, taking $3500 down to $1000, and it is stored on the
			// vehicle as well as shown.
			Assert.Equal(("$1000", 100, mixed), (Text("PaintsSheet/UI/Funds"), Pumper.ActivePaint, Pumper.CustomColor));

			Start(dir);
			// The save keeps 8 bits a channel.
			Color saved = NGUIText.ParseColor(NGUIText.EncodeColor(mixed), 0);
			Assert.Equal((100, saved, saved), (Pumper.ActivePaint, Pumper.CustomColor, Body.color));
			Assert.Equal("$1000", Text("Funds"));
		}

		[Fact]
		public void WheelsArePreviewedAndBought()
		{
			string dir = Start();
			// The first NextWheel only previews Alloy at $2000; leaving with Back puts the Steel
			// wheels back.
			Run("click Garage", "wait 2", "click Wheels", "wait 2.5", "click NextWheel");
			Assert.Equal(("Alloy", "$2000"), (WheelMesh, Text("Price")));
			Run("click Back", "wait 2");
			Assert.Equal("Steel", WheelMesh);
			Run("click Wheels", "wait 2.5", "click NextWheel", "click BuySell");
			// Chrome costs $4000 here, since $5000 becomes $1000.
			Assert.Equal(("Chrome", "$1000", 112), (WheelMesh, Text("WheelsSheet/UI/Funds"), Pumper.ActiveWheel));

			Start(dir);
			Assert.Equal("Chrome", WheelMesh);
		}

		[Fact]
		public void AccessoriesArePreviewedAndOnlyTheFittedOneStays()
		{
			string dir = Start();
			Run("click Garage", "wait 2", "click Accessories", "wait 2", "click Exhaust", "wait 2", "click NextAccessory");
			Assert.Equal((true, false, "$1200"), (Fitted("Stack Exhaust"), Fitted("Twin Exhaust"), Text("Price")));
			Run("click NextAccessory");
			Assert.Equal((false, true), (Fitted("Stack Exhaust"), Fitted("Twin Exhaust")));
			// Twin is bought, then Stack is previewed again; the stored accessory stays the bought
			// one.
			Run("click BuySell", "click PrevAccessory");
			Assert.Equal((true, false, 145), (Fitted("Stack Exhaust"), Fitted("Twin Exhaust"), Pumper.GetAccessory(AccessoryType.eExhaust)));
			Run("click Back", "wait 2");
			Assert.Equal((false, true), (Fitted("Stack Exhaust"), Fitted("Twin Exhaust")));

			Start(dir);
			// Twin cost $1600, since $5000 becomes $3400 after the restart.
			Assert.Equal((false, true, "$3400"), (Fitted("Stack Exhaust"), Fitted("Twin Exhaust"), Text("Funds")));
		}

		[Fact]
		public void PumpsUnlockInTurnAndReportTheirAchievements()
		{
			string dir = Start();
			Run("click Garage", "wait 2", "click Pump", "wait 2.5");
			Assert.Equal(("Padlock", "Padlock"), (Sprite("PumpMod2"), Sprite("PumpMod3")));
			// PumpMod2 needs the first mod, so buying it is refused and funds stay at $5000.
			Run("click PumpMod2", "click BuySell");
			Assert.Equal(("$5000", "Requires 'New Hoses'", "Transaction failed, please try again later!"), (Text("PumpSheet/UI/Funds"), Text("PumpLCD/Requires"), Text("Notification/Text")));
			// Mod 1 and mod 2 together cost $4500, leaving $500.
			Run("click PumpMod1", "click BuySell", "click PumpMod2", "click BuySell");
			Assert.Equal(("$500", "pump", "pump"), (Text("PumpSheet/UI/Funds"), Sprite("PumpMod2"), Sprite("PumpMod3")));
			Assert.Equal(new[] { "CgkIkIvSpc8DEAIQDQ", "ACHIEVEMENT_ID_DUAL_TURBINE" }, PumpUnlocked);
			Run("click PumpMod3");
			Assert.Equal("Needed: $8500", Text("Locked/Reason"));

			Start(dir);
			Assert.Equal(new[] { "CgkIkIvSpc8DEAIQDQ", "ACHIEVEMENT_ID_DUAL_TURBINE" }, PumpUnlocked);
		}

		static string Sprite(string name) => GameObject.Find(name).GetComponent<UISprite>().spriteName;

		/// <summary>
		/// Unlocked narrowed to the three ids this test checks, in their unlock order, so other
		/// achievements earned along the way cannot upset the array comparison.
		/// </summary>
		static string[] PumpUnlocked => Unlocked.Where(id => id == "CgkIkIvSpc8DEAIQDQ" || id == "ACHIEVEMENT_ID_DUAL_TURBINE" || id == "CgkIkIvSpc8DEAIQDw").ToArray();
	}
}
