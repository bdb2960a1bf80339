using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	// The fire job: fires burning on the map, the GPS, the fight on foot and its reward, driven with the player's
	// own commands.
	public class FireTests
	{
		static FireObjectData Fire(int number) => Catalogue.GetFireObjectDataNum(number);
		static FireObjectData[] Burning => Enumerable.Range(356, 12).Select(Fire).Where(f => f.FireTime > 0).ToArray();
		static TweenColor Pulse => GameObject.Find("GPS").GetComponent<TweenColor>();
		static Color LabelColor(string name) => GameObject.Find(name).GetComponent<UILabel>().color;
		static bool Shows(string name, string text) => GameObject.Find(name).GetComponentsInChildren<UILabel>().Any(l => l.text == text);

		// From the depot, south to its crossing, right onto the west road and on along it.
		static void DriveWest()
		{
			Run("press Accelerator", "wait 3", "release Accelerator", "wait 1.4");
			Run("press Wheel 0 1", "drag Wheel 1 0", "drag Wheel 0.1 -1", "drag Wheel -1 0", "drag Wheel -0.1 1", "wait 3", "release Wheel");
			Run("press Accelerator", "wait 4", "release Accelerator");
		}

		// Waits, as a player watching the screen, until done (at most the given seconds).
		static void Until(System.Func<bool> done, float seconds)
		{
			for (float t = 0f; t < seconds && !done(); t += 0.1f)
				Run("wait 0.1");
			Assert.True(done());
		}

		// On to the next crossing west, where the fire's trigger shows the fire button.
		static void ComeToTheFire() => Until(() => GameObject.Find("FireBtn"), 10f);

		// The first fire of a new game: the truck stands by it with the fight view open.
		internal static void FightTheTrashcan()
		{
			Run("click GPS", "wait 0.5", "click Fire1", "wait 1");
			DriveWest();
			ComeToTheFire();
			Run("press Brake", "wait 1.6", "release Brake", "click FireBtn", "wait 3", "click Water", "wait 6");
		}

		// Both of its fires put out, the water closed and the truck looked at, then Close.
		static void PutOutTheTrashcan()
		{
			FightTheTrashcan();
			Run("press AimKnob", "drag AimKnob 50 0", "wait 1.4", "release AimKnob", "wait 6");
			Run("click Water", "press AimKnob", "drag AimKnob -100 0", "wait 1.6", "release AimKnob", "wait 0.5");
			Run("press AimKnob", "drag AimKnob 0 -100", "wait 0.3", "release AimKnob", "wait 0.5", "click CloseFire", "wait 8");
		}

		[Fact]
		public void AFirstGameBurnsFourFiresOneOfEachCategoryFirstAndTargetsTheTrashcan()
		{
			Start();
			Play(false);
			Assert.Equal(new[] { 1, 2, 2, 4 }, Burning.Select(f => f.Category).OrderBy(c => c));
			Assert.Equal((true, 1), (Fire(356).FireTime > 0, Fire(356).FireLod));
			Run("click GPS", "wait 0.5");
			Assert.Equal("垃圾箱, 1 km", Text("Fire1/Label"));
			Assert.Equal(new[] { SSTools.darkgreen, SSTools.orange, Color.red, SSTools.orange }, new[] { 1, 2, 3, 4 }.Select(i => LabelColor("Fire" + i + "/Label")));
			// With a target the GPS button does not pulse.
			Run("click GPSCancel", "wait 36");
			Assert.False(Pulse.enabled);
		}

		[Fact]
		public void AFireGrowsOnlyOutOfSightBurnsOutAtItsLastLevelAndComesBackAfterItsResetTime()
		{
			Start();
			Play(false);
			FireObjectData target = Fire(356);
			FireObjectData far = Burning.First(f => f.Category == 2 && !IWManager.Instance.IsCellVisible(f.Key));
			Assert.True(IWManager.Instance.IsCellVisible(target.Key));
			// Their time to grow has come.
			int now = SSTools.Seconds();
			target.FireLod = far.FireLod = 0;
			target.FireTime = far.FireTime = now - 1;
			Run("wait 1.1");
			Assert.Equal((0, 1, true), (target.FireLod, far.FireLod, far.FireTime > now));

			// At the last level the fire burns out and another of its category takes its place; the target burns on.
			target.FireLod = 1;
			far.FireTime = now - 1;
			Run("wait 1.1");
			Assert.True(far.Burned);
			Assert.InRange(far.ResetTime - now, 86400, 86402);
			Assert.Equal(new[] { 1, 2, 2, 4 }, Burning.Select(f => f.Category).OrderBy(c => c));
			Assert.Contains(target, Burning);

			far.ResetTime = now - 1;
			Run("wait 1.1");
			Assert.True(far.IsAvailable());
		}

		[Fact]
		public void AFireBurnedOutWithNoOtherOfItsCategoryFreeLeavesItsPlaceEmpty()
		{
			PlayWithoutTraffic();
			int now = SSTools.Seconds();
			foreach (FireObjectData f in Enumerable.Range(356, 12).Select(Fire).Where(f => f.Category == 2 && f.IsAvailable()))
				f.ResetTime = now + 60;
			FireObjectData far = Burning.First(f => f.Category == 2 && !IWManager.Instance.IsCellVisible(f.Key));
			FireObjectData other = Burning.First(f => f.Category == 2 && f != far);
			int time = other.FireTime;
			far.FireLod = far.MaxLod;
			far.FireTime = now - 1;
			Run("wait 1.1");
			Assert.Equal(new[] { 1, 2, 4 }, Burning.Select(f => f.Category).OrderBy(c => c));
			Assert.Equal(time, other.FireTime);
		}

		[Fact]
		public void TheLastFireOutIsRewardedWithNoNextEmergency()
		{
			Start();
			// Every other fire was put out lately.
			foreach (FireObjectData f in Enumerable.Range(357, 11).Select(Fire))
				f.ResetTime = SSTools.Seconds() + 3600;
			Play(false);
			Assert.Equal(new[] { Fire(356) }, Burning);
			PutOutTheTrashcan();
			Assert.Equal("1000", Text("RewardValue"));
			Assert.False(GameObject.Find("NextEmergency").GetComponent<UIButton>().isEnabled);
		}

		[Fact]
		public void TheGPSRoutesCellByCellAndPulsesWithoutATarget()
		{
			string dir = Start();
			Play(false);
			Run("click DepotBtn", "wait 8");
			// A game with its fires saved has no target.
			Start(dir);
			Play(false);
			Run("wait 30");
			Assert.True(Pulse.enabled);
			Run("wait 5");
			Assert.False(Pulse.enabled);

			Run("click GPS", "wait 0.5");
			Assert.Equal("垃圾箱, 1 km", Text("Fire1/Label"));
			// The fuel route takes the place of the fire's, arrows and all.
			Run("click Fire1", "wait 1", "click GPS", "wait 0.5", "click NavigateFuel", "wait 1");
			Assert.Equal("4km", Text("RouteDistance"));
			Assert.True(GameObject.Find("-172_-138/ArrowStraight(Clone)") && !GameObject.Find("-172_-138/ArrowTurnB(Clone)"));
			Run("press Accelerator", "wait 11", "release Accelerator");
			Assert.Equal("3km", Text("RouteDistance"));
			Assert.True(GameObject.Find("-172_-139/N2S") && GameObject.Find("-172_-140/N2W"));
			Run("wait 8");
			Assert.Equal("2km", Text("RouteDistance"));
			// Back to the depot: round the block from the lane south.
			Run("click GPS", "wait 0.5", "click NavigateDepot", "wait 1");
			Assert.Equal("4km", Text("RouteDistance"));
		}

		[Fact]
		public void TheHoseFightsTheFireUntilTheTankRunsDryAndAFireLeftBurningCanBeFoughtAgain()
		{
			Start();
			Play(false);
			Run("click GPS", "wait 0.5", "click Fire1", "wait 1");
			Assert.Equal("1km", Text("RouteDistance"));
			DriveWest();
			ComeToTheFire();
			// The target was reached on entering its cell.
			Assert.False(GameObject.Find("RouteDistance"));
			Run("click FireBtn");
			Assert.Equal("You have to stop!", Text("Notification/Text"));

			Run("press Brake", "wait 1.6", "release Brake", "click FireBtn", "wait 3");
			Assert.True(GameObject.Find("AimKnob") && GameObject.Find("MoveKnob") && GameObject.Find("FireUI/Water"));
			Assert.Equal("100%", Text("Progress"));
			Vector3 fire = IWFire.current.Transf.position;
			float away = Vector3.Distance(World.FPSCharacter.transform.position, fire);
			Run("press MoveKnob", "drag MoveKnob 0 100", "wait 1", "release MoveKnob", "click Water");
			Assert.InRange(away - Vector3.Distance(World.FPSCharacter.transform.position, fire), 3f, 5f);
			Until(() => Shows("Health1", "Extinguished!"), 10f);
			Assert.InRange(int.Parse(Text("Progress").TrimEnd('%')), 30, 70);
			Assert.InRange(World.VIM.Water, 900f, 995f);

			// Looking up, the water hits nothing until the tank is empty.
			Run("press AimKnob", "drag AimKnob 0 100", "wait 0.5", "release AimKnob");
			Until(() => World.VIM.Water <= 0f, 120f);
			Assert.Equal("No more water!", Text("Notification/Text"));
			Assert.Equal(Color.red, GameObject.Find("FireUI/Water").GetComponent<UISprite>().color);
			Run("wait 1");
			Assert.Equal(0f, World.FPSCharacter.WaterPower);

			Run("send FireUI OnClose", "wait 1");
			Assert.False(GameObject.Find("FireUI"));
			Run("click FireBtn", "wait 3");
			Assert.True(GameObject.Find("FireUI"));
		}

		[Fact]
		public void TheRewardCounterCountsOnFromItsStartDownAndNotAtAllAndEachTimeSaysItIsDone()
		{
			PlayWithoutTraffic();
			ProgressScroller counter = GameMenuHelper.Instance.Reward.Reward;
			int done = 0;
			int[][] counts = { new[] { 1000, 1250 }, new[] { 1250, 1000 }, new[] { 1000, 1000 } };
			for (int i = 0; i < counts.Length; i++)
			{
				counter.ValueBegin = counts[i][0];
				counter.ValueEnd = counts[i][1];
				counter.PlayProgress(() => done++);
				Run("wait 5.5");
				Assert.Equal((counts[i][1].ToString(), i + 1), (counter.ActiveValue.text, done));
			}
		}

		[Fact]
		public void AFireOutIsCreditedCountedUpWithTheAdBonusAndTheNextEmergencyIsRouted()
		{
			string dir = Start();
			Run("click Garage", "wait 2", "click Paints", "wait 2.5", "click NextPaint", "click BuySell", "click Back", "wait 2", "click Back", "wait 2");
			Play(false);
			FightTheTrashcan();
			// The second fire, right of the first, then back to the truck.
			Run("press AimKnob", "drag AimKnob 50 0", "wait 1.4", "release AimKnob", "wait 6");
			Assert.Equal("Extinguished!", Text("Progress"));
			Assert.False(GameObject.Find("CloseFire"));
			Run("click Water", "press AimKnob", "drag AimKnob -100 0", "wait 1.6", "release AimKnob", "wait 0.5");
			Run("press AimKnob", "drag AimKnob 0 -100", "wait 0.3", "release AimKnob", "wait 0.5");
			int water = Mathf.RoundToInt(Fire(356).WaterUsed);
			// A second tap on Close does not report the fire again.
			Run("click CloseFire", "wait 0.2", "click CloseFire", "wait 8");
			Assert.Equal(("1000", water.ToString(), "2"), (Text("RewardValue"), Text("WaterValue"), Text("UnlocksValue")));

			Run("click RewardBonus", "wait 6");
			Assert.Equal("1250", Text("RewardValue"));
			string next = Text("NextEmergency/Label");
			FireObjectData suggested = (FireObjectData)GameObject.Find("NextEmergency").GetComponent<Tag>().ObjectValue;
			Assert.Equal(suggested.Category == 1 ? SSTools.darkgreen : suggested.Category == 2 ? SSTools.orange : Color.red, LabelColor("NextEmergency/Label"));
			Run("click NextEmergency", "wait 2");
			Assert.Equal(next.Substring(next.IndexOf(", ") + 2).Replace(" km", "km"), Text("RouteDistance"));
			Assert.Equal((4750, "4750"), (Local.Funds, Text("Funds")));
			Assert.Contains("ACHIEVEMENT_ID_FIRST_FIRE", Unlocked);
			Assert.Equal((1, 1), (AchievementManager.Instance.GetIntProgress("fires"), AchievementManager.Instance.GetIntProgress("cat1")));
			Assert.Equal(water, AchievementManager.Instance.GetIntProgress("water"));
			Run("click GPS", "wait 0.5");
			Assert.StartsWith("[ff0000]2[-]", Text("NewItems"));
		}

		[Fact]
		public void AFireReportTheServerRefusesEndsTheFight()
		{
			// Started in the world alone, the game has no profile on the server.
			Start(null, 4f, "IW_World");
			PutOutTheTrashcan();
			Assert.StartsWith("Your session has expired!", Text("MessageUI/Message"));
			Assert.True(!GameObject.Find("FireUI") && GameObject.Find("Accelerator"));
		}
	}
}
