using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	// The traffic scene's cars and the cells' pedestrians, in the world reached from the menu.
	public class TrafficTests
	{
		static IEnumerable<GameObject> Cars => TrafficSystem.Instance().Vehicles.Where(v => v.activeSelf);
		static IEnumerable<TrafficLogic> PhysicsCars => Cars.Select(c => c.GetComponent<TrafficLogic>()).Where(c => c && c.Next);
		static IWNPCMovement[] Pedestrians => Object.FindObjectsOfType<IWNPCMovement>();
		static float Speed(Component c) => c.GetComponent<Rigidbody>().velocity.magnitude;
		static IWCell CellOf(Component c) => c.GetComponentInParent<IWCell>();

		// Samples the running game every quarter second for the given time, or until until holds.
		static void Watch(float seconds, System.Func<bool> until)
		{
			for (float t = 0f; t < seconds && !until(); t += 0.25f)
				Run("wait 0.25");
		}

		[Fact]
		public void CarsSpawnOnWaypointsNearTheTruckFollowTheLanesAndStopAtRedLights()
		{
			Start();
			Play();
			Assert.True(TrafficSystem.Instance());
			var kinds = new HashSet<string>();
			var running = new HashSet<GameObject>();
			var cells = new Dictionary<TrafficLogic, HashSet<IWCell>>();
			TrafficLogic stopped = null;
			TrafficWaypoint red = null;
			Watch(240f, () =>
			{
				// A car that has just come on stands on a waypoint, away from the truck.
				foreach (GameObject car in Cars.Where(c => !running.Contains(c)))
				{
					Assert.InRange(Vector3.Distance(car.transform.position, Truck), 10f, 150f);
					Assert.InRange(Object.FindObjectsOfType<TrafficWaypoint>().Min(w => Vector3.Distance(w.transform.position, car.transform.position)), 0f, 5f);
					kinds.Add(car.GetComponent<TrafficLogic>() ? "physics" : "kinematic");
				}
				running = new HashSet<GameObject>(Cars);
				foreach (TrafficLogic car in PhysicsCars)
				{
					if (!cells.ContainsKey(car))
						cells[car] = new HashSet<IWCell>();
					cells[car].Add(CellOf(car.Next));
					// (On the road through a crossing: a side road's entry gives way too once green.)
					if (red == null && car.Next.Stop && car.Next.AdditionalPriorities.Length == 0 && Speed(car) < 0.1f && Vector3.Distance(car.RaycastOrigin.position, car.Next.transform.position) < 1.5f)
						(stopped, red) = (car, car.Next);
				}
				return red != null && !red.Stop && cells.Values.Any(c => c.Count >= 2);
			});
			Assert.Equal(new[] { "kinematic", "physics" }, kinds.OrderBy(k => k));
			Assert.Contains(cells.Values, c => c.Count >= 2);
			// It stood at the red light, and drives on when the crossing's manager turns it green.
			Assert.NotNull(red);
			TrafficSet set = CellOf(red).GetComponent<TrafficManager>().Sets.First(s => s.Waypoints.Contains(red));
			Assert.True(set.Lights.All(l => l.Green.activeSelf && !l.Red.activeSelf));
			Watch(6f, () => stopped.Next != red);
			Assert.NotEqual(red, stopped.Next);
		}

		[Fact]
		public void KinematicCarsOpenATollGateAndCloseItBehindThem()
		{
			Start();
			Play();
			// No car comes on while the truck drives to the gate, so none opens it before the truck stands there.
			TrafficSystem ts = TrafficSystem.Instance();
			ts.SetCustomSafeCheck(waypoint => false);
			ts.Clear();
			IWTollGate toll = ServiceTests.DriveIntoTheTollRoad()[1];
			ServiceTests.StopAtTheToll();
			Assert.Empty(Cars);
			Assert.True(toll.GateCollider.enabled);
			// The truck has not paid: only a car coming through opens the gate.
			ts.SetCustomSafeCheck(null);
			Watch(240f, () => !toll.GateCollider.enabled);
			Assert.False(toll.GateCollider.enabled);
			// Switched off and on again (as a cell leaving the view and coming back) with the car inside, it opens again.
			toll.gameObject.SetActive(false);
			Run("wait 0.1");
			toll.gameObject.SetActive(true);
			Run("wait 0.1");
			Assert.False(toll.GateCollider.enabled);
			Watch(30f, () => toll.GateCollider.enabled);
			Assert.True(toll.GateCollider.enabled);
		}

		[Fact]
		public void ACarGivesWayAtACrossingWhileACarCrossesOnTheRoad()
		{
			Start();
			Play();
			for (int tries = 0; tries < 10; tries++)
			{
				// A car leaving a cell for a side road's entry into the next one, 25 to 35 units before it (room to stop).
				TrafficLogic car = null;
				TrafficWaypoint exit = null, entry = null;
				Watch(120f, () => (car = PhysicsCars.FirstOrDefault(c =>
				{
					exit = c.Next;
					entry = exit.Destinations != null && exit.Destinations.Length == 1 ? exit.Destinations[0] : null;
					float d = entry ? Vector3.Distance(c.RaycastOrigin.position, entry.transform.position) : 0f;
					return entry && entry.AdditionalPriorities.Length > 0 && !entry.Stop && d > 25f && d < 35f && Speed(c) > 5f;
				})) != null);
				Assert.True(car, "no car came to a crossing from a side road");
				// Another of the system's cars stands for one crossing there: it is registered on the exit it drives to.
				TrafficLogic crossing = TrafficSystem.Instance().Vehicles.Select(c => c.GetComponent<TrafficLogic>()).First(c => c && c != car);
				entry.AdditionalPriorities[0].AddPriorityVehicle(crossing);
				// The car waits on the crossing car (a stand-off between them is forced open).
				Assert.True((bool)typeof(TrafficLogic).GetMethod("Depends", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(car, new object[] { crossing }));
				float speed = Speed(car), slowest = speed;
				bool red = false;
				Watch(6f, () =>
				{
					if (car.Next == exit)
						slowest = Mathf.Min(slowest, Speed(car));
					red |= entry.Stop;
					return false;
				});
				bool before = car.Next == exit || car.Next == entry;
				entry.AdditionalPriorities[0].RemovePriorityVehicle(crossing);
				// A light turning red ahead slows it as well: that try tells nothing.
				if (!car.gameObject.activeSelf || red)
					continue;
				// It slows down to let the crossing car by, and drives on into the crossing once it is clear (unless
				// its light has turned red).
				Assert.True(before && slowest < speed / 2f, "the car did not give way at " + entry.name);
				Watch(15f, () => !car.gameObject.activeSelf || car.Next != exit && car.Next != entry || entry.Stop);
				Assert.True(entry.Stop || !car.gameObject.activeSelf || car.Next != entry, "the car did not go on at " + entry.name);
				return;
			}
			Assert.Fail("every car watched met a red light or left");
		}

		[Fact]
		public void ACarHeldAtASideRoadsRedLightStillGivesWayOnceGreen()
		{
			Start();
			Play();
			TrafficLogic car = null;
			TrafficWaypoint red = null;
			// Held: within 1 unit of its red light (farther off, a car still creeps up to the line), with nothing
			// ahead in its cast (something there moves it on or forces it past, the deadlock rule).
			System.Reflection.FieldInfo hit = typeof(TrafficLogic).GetField("_hit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			Watch(400f, () => (car = PhysicsCars.FirstOrDefault(c => (red = c.Next).Stop && red.AdditionalPriorities.Length > 0 && Speed(c) < 0.1f && Vector3.Distance(c.RaycastOrigin.position, red.transform.position) < 1f && !(bool)hit.GetValue(c))) != null);
			Assert.True(car, "no car stood at a side road's red light");
			// No other car comes on or into its way (with none near, it stops casting and keeps what it last saw).
			TrafficSystem ts = TrafficSystem.Instance();
			ts.SetCustomSafeCheck(waypoint => false);
			foreach (GameObject other in Cars.Where(c => c != car.gameObject).ToList())
				ts.RemoveRunning(other);
			Assert.Equal(new[] { car.gameObject }, Cars);
			TrafficLogic crossing = ts.Vehicles.Select(c => c.GetComponent<TrafficLogic>()).First(c => c && c != car);
			red.AdditionalPriorities[0].AddPriorityVehicle(crossing);
			Watch(30f, () => !red.Stop);
			Assert.False(red.Stop);
			// Green, but a car crosses: it stays at a standstill until the crossing is clear.
			Watch(3f, () => car.Speed > 0f);
			Assert.Equal(0f, car.Speed);
			red.AdditionalPriorities[0].RemovePriorityVehicle(crossing);
			Watch(6f, () => car.Next != red);
			Assert.NotEqual(red, car.Next);
		}

		[Fact]
		public void KinematicCarsWithoutBrakeLightsSlowDown()
		{
			Start();
			Run("click Play", "wait 2.5");
			if (GameObject.Find("ControlsSheet/UI"))
				Run("click Next");
			Watch(4f, () => TrafficSystem.Instance());
			// The traffic scene is there and its cars are not on yet.
			Assert.Empty(Cars);
			foreach (SimpleTraffic st in TrafficSystem.Instance().Vehicles.Select(v => v.GetComponent<SimpleTraffic>()).Where(st => st))
				st.BrakeLight = null;
			var log = new System.IO.StringWriter();
			System.IO.TextWriter output = System.Console.Out;
			System.Console.SetOut(log);
			var speeds = new Dictionary<GameObject, float>();
			bool slowed = false;
			Watch(120f, () =>
			{
				foreach (GameObject c in Cars.Where(c => c.GetComponent<SimpleTraffic>()))
				{
					slowed |= speeds.TryGetValue(c, out float was) && Speed(c.transform) < was - 0.1f;
					speeds[c] = Speed(c.transform);
				}
				return slowed;
			});
			System.Console.SetOut(output);
			Assert.True(slowed, "no kinematic car slowed down");
			Assert.DoesNotContain("NullReferenceException", log.ToString());
		}

		[Fact]
		public void APathIsFoundOverTheLoadedCellsWaypoints()
		{
			PlayWithoutTraffic();
			TrafficWaypoint[] all = Object.FindObjectsOfType<TrafficWaypoint>();
			// The lanes out of the loaded cells lead nowhere.
			Assert.Contains(all, w => w.Destinations == null || w.Destinations.Contains(null));
			TrafficWaypoint entry = all.First(w => w.Destinations != null && w.Destinations.Length > 1);
			Assert.Equal(new[] { entry, entry.Destinations[1] }, TrafficWaypoint.FindPath(entry, entry.Destinations[1]));
			Assert.Null(TrafficWaypoint.FindPath(entry, new GameObject("Nowhere").AddComponent<TrafficWaypoint>()));
		}

		[Fact]
		public void CarsPullOverWhileTheTrucksBeaconsAreOnNearby()
		{
			Start();
			Play();
			Watch(120f, () => Cars.Count(c => Vector3.Distance(c.transform.position, Truck) < 35f) > 0);
			Assert.True(Cars.Any(c => Vector3.Distance(c.transform.position, Truck) < 35f), "no car came near the truck");
			var right = new HashSet<GameObject>();
			Watch(1f, () =>
			{
				right.UnionWith(Cars.Where(RightSignal));
				return false;
			});
			Assert.Empty(right);

			Run("click BeaconsBtn");
			GameObject[] near = Cars.Where(c => Vector3.Distance(c.transform.position, Truck) < 45f).ToArray();
			var close = new HashSet<GameObject>();
			Watch(1.5f, () =>
			{
				close.UnionWith(Cars.Where(c => Vector3.Distance(c.transform.position, Truck) < 52f));
				right.UnionWith(Cars.Where(RightSignal));
				return false;
			});
			// Each car near the truck signals right as it keeps to the right of its waypoints; no other does.
			Assert.NotEmpty(near);
			Assert.All(near.Where(c => c.activeSelf), c => Assert.Contains(c, right));
			Assert.Subset(close, right);
		}

		static bool RightSignal(GameObject car)
		{
			TrafficLogic tl = car.GetComponent<TrafficLogic>();
			Renderer light = tl ? tl.TurnRightLight : car.GetComponent<SimpleTraffic>().TurnRightLight;
			return light.material.GetFloat("_Intensity") > 0f;
		}

		[Fact]
		public void CarsAreReleasedWithTheirCells()
		{
			Start();
			Play();
			// Only the cells' release takes cars away here: the system keeps far cars and the cars stand still.
			TrafficSystem ts = TrafficSystem.Instance();
			(ts.RemoveDistance, ts.RemoveOtherDirection) = (10000f, -10000f);
			Watch(30f, () => Cars.Count() >= 4);
			ts.Suspend();
			Dictionary<TrafficLogic, string> cars = PhysicsCars.ToDictionary(c => c, c => CellOf(c.Next).GetKey());
			Assert.NotEmpty(cars);

			Run("press Accelerator", "wait 25", "release Accelerator");
			bool Loaded(string key) => IWManager.Instance.Cells[key].cell;
			Assert.Contains(cars, c => !Loaded(c.Value));
			Assert.All(cars.Where(c => !Loaded(c.Value)), c => Assert.False(c.Key.gameObject.activeSelf));
		}

		[Fact]
		public void WithTrafficOffThereAreNoCars()
		{
			PlayWithoutTraffic();
			Run("wait 10");
			Assert.Null(TrafficSystem.Instance());
			Assert.Empty(Object.FindObjectsOfType<TrafficLogic>());
			Assert.Empty(Object.FindObjectsOfType<SimpleTraffic>());
		}

		[Fact]
		public void PedestriansWalkFromPointToPoint()
		{
			PlayWithoutTraffic();
			IWNPCMovement walker = Pedestrians.First(p => CellOf(p).GetKey() == "-172_-138");
			var points = new List<NPCMovementTarget>();
			Vector3 at = walker.transform.position;
			float path = 0f, step = 0f;
			Watch(30f, () =>
			{
				if (walker.LastTarget && !points.Contains(walker.LastTarget))
					points.Add(walker.LastTarget);
				Vector3 now = walker.transform.position;
				(path, step, at) = (path + Vector3.Distance(at, now), Mathf.Max(step, Vector3.Distance(at, now)), now);
				return points.Count > 2;
			});
			// Round the points of the depot's block, each on from the one before, at a walk.
			Assert.Equal(3, points.Count);
			for (int i = 1; i < points.Count; i++)
				Assert.Contains(points[i], points[i - 1].NextTargets);
			Assert.True(path > 15f && step < 1f, $"walked {path} in steps up to {step}");
			// Sent back to the first point and knocked down before it sets off, it walks to no point.
			walker.SetTarget(points[0]);
			walker.SetDead(true);
			Run("wait 3");
			Assert.NotEqual(points[0], walker.LastTarget);
		}

		[Fact]
		public void APedestrianWavesAtTheTruckAndGoesLimpWhenHit()
		{
			PlayWithoutTraffic();
			// The one standing in the road south of the depot.
			Run("press Accelerator", "wait 10.5", "release Accelerator", "press Brake", "wait 2", "release Brake");
			IWNPCMovement waving = Pedestrians.Single(p => CellOf(p).GetKey() == "-172_-139");
			Assert.InRange(Vector3.Distance(Camera.main.transform.position, waving.transform.position), 0f, waving.IdleWaveDistance);
			bool waved = false;
			for (int i = 0; i < 90 && !waved; i++)
			{
				Run("wait 0.03");
				waved = waving.Animator.GetBool("Wave");
			}
			Assert.True(waved);
			// Told to stop waving, it waves no more.
			waving.StopWave();
			Watch(2.5f, () => waving.Animator.GetBool("Wave"));
			Assert.False(waving.Animator.GetBool("Wave"));

			// Back a little (the brake held reverses) for a run at it.
			Run("press Brake", "wait 2", "release Brake", "press Accelerator", "wait 6");
			Assert.True(waving.RH.Ragdolled);
			Assert.False(waving.Animator.enabled || waving.HitTrigger.enabled || waving.GetComponent<CharacterController>().enabled);
		}

		[Fact]
		public void PedestriansAreSuspendedDuringAFireFightAndReleasedWithTheirCells()
		{
			PlayWithoutTraffic();
			// The first fire's crossing has walkers; during the fight they stand, and they walk on after it.
			FireTests.FightTheTrashcan();
			IWNPCMovement[] walkers = Pedestrians.Where(p => CellOf(p).GetKey() == "-171_-138").ToArray();
			Assert.NotEmpty(walkers);
			Vector3[] at = walkers.Select(w => w.transform.position).ToArray();
			Run("wait 3");
			Assert.Equal(at, walkers.Select(w => w.transform.position));
			Run("send FireUI OnClose", "wait 2");
			if (GameObject.Find("RewardOk"))
				Run("click RewardOk", "wait 2");
			Assert.All(walkers, w => Assert.NotEqual(at[System.Array.IndexOf(walkers, w)], w.transform.position));

			// On west, the crossing's cell goes out with its walkers; back (the brake held reverses), they are there again.
			Run("press Accelerator", "wait 20", "release Accelerator");
			Assert.All(walkers, w => Assert.False(w.gameObject.activeSelf || w.transform.parent));
			Assert.Null(IWManager.Instance.Cells["-171_-138"].cell);
			Run("press Brake");
			Watch(40f, () => Pedestrians.Any(p => CellOf(p).GetKey() == "-171_-138"));
			Assert.Contains(Pedestrians, p => CellOf(p).GetKey() == "-171_-138");
		}
	}
}
