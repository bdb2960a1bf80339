// The scene "IW_World" (the open world), built from the real classes of src/ as the scene holds them: the game
// manager, the HUD with its dialogs, the world streamer with its cell and asset prefabs, the climate and the
// minimap. Cell prefabs are 108 units square with one lane each way on every open side (the map's contract);
// HUD objects are named after their GameMenuHelper field (`click GPS`, `click DepotBtn`).
using System.Collections.Generic;
using UnityEngine;
using static Player.MenuScene;

namespace Player
{
	public static class WorldScene
	{
		public const string TrafficLevel = "IW_Traffic";
		const IWDirection AllSides = IWDirection.IWNorth | IWDirection.IWSouth | IWDirection.IWWest | IWDirection.IWEast;
		// Where a cell's border waypoints stand, and how far a lane lies from the road's middle.
		const float Edge = 50f;
		const float Lane = 3f;
		// Ground colliders' layer: the game's raycasts find the road with the mask of layer 12.
		const int GroundLayer = 12;

		public static void Build()
		{
			Scenes.Persistent();
			Light sun = Obj("DirectionalLight", null).AddComponent<Light>();
			Camera cam = Obj("MainCamera", null).AddComponent<Camera>();
			cam.tag = "MainCamera";
			cam.farClipPlane = 1000f;
			cam.gameObject.AddComponent<AudioListener>();
			cam.gameObject.AddComponent<CameraSmoothFollow>();
			cam.gameObject.AddComponent<TweenTransform>();
			cam.gameObject.AddComponent<CameraFreeView>().enabled = false;
			cam.gameObject.AddComponent<CameraTopFollow>().enabled = false;

			GameObject hud = Obj("HUD", null);
			GameMenuHelper gmh = Hud(hud);

			GameObject gm = Obj("_GameManager_", null);
			PerformanceStats stats = gm.AddComponent<PerformanceStats>();
			stats.StatsLabel = Label(hud, "Stats");
			IWGameManager iwg = gm.AddComponent<IWGameManager>();
			iwg.GameDataPrefab = GameData.Prefab;
			iwg.DirectionalLight = sun;
			iwg.MainCamera = cam;
			// The vehicle a start in this scene drives (test mode, as without the menu).
			iwg.LocalTestVehicle = 0;
			iwg.TrafficLevel = TrafficLevel;
			iwg.Notification = Obj("Notification", hud).AddComponent<SSNotification>();
			iwg.Notification.Label = Label(iwg.Notification.gameObject, "Text");
			iwg.PlayerInput = Inputs(hud);
			iwg.FPSCharacter = FPSCharacter();
			gm.AddComponent<MessageManager>().Message = Message(Obj("Messages", hud));

			OverlayManager overlay = Obj("OverlayManager", hud).AddComponent<OverlayManager>();
			overlay.Overlay = Fader(Obj("Overlay", overlay.gameObject), 1f, 0f);
			Label(overlay.Overlay.gameObject, "Text");

			Obj("IWClimate", null).AddComponent<IWClimate>().Sun = sun;
			IWMinimap minimap = Obj("IWMinimap", hud).AddComponent<IWMinimap>();
			minimap.CellsPerFrame = 2;
			minimap.View = Obj("View", minimap.gameObject);
			minimap.Map = Obj("Map", minimap.View).transform;
			minimap.View.SetActive(false);

			IWManager iw = Obj("IWManager", null).AddComponent<IWManager>();
			iw.CellPrefabs = Cells();
			iw.Assets = Assets();
			iw.DirectionPrefabs = new[] { Marker("ArrowTurnA"), Marker("ArrowTurnB"), Marker("ArrowStraight") };
			iw.NPCWaypoint = EngineHost.Prefab(() =>
			{
				GameObject go = Marker("NPCWaypoint");
				IWNPCTarget target = go.AddComponent<IWNPCTarget>();
				target.NextTargets = new NPCMovementTarget[0];
				// A walker stands half a unit above its points (no gravity here): it reaches one within a unit.
				target.MinDistance = 1f;
				return go;
			});
			iw.NPCPrefabs = TrafficScene.Pedestrians();
			iw.LevelMaterials = new IWLevelMaterial[0];
		}

		// The cell prefabs: one road cell for each set of open sides (its PrefabId is the set's flags, 4-way
		// crossings are intersections), then the fire depot (16) and the fuel station (17).
		static GameObject[] Cells()
		{
			var cells = new List<GameObject>();
			for (int sides = 1; sides < 16; sides++)
			{
				int id = sides;
				cells.Add(EngineHost.Prefab(() => sides == 15 ? Intersection(id) : Cell<IWCell>("Road" + id, id, (IWDirection)id, IWDestinationType.IWDestination1).gameObject));
			}
			cells.Add(EngineHost.Prefab(FireDepotCell));
			cells.Add(EngineHost.Prefab(FuelStationCell));
			return cells.ToArray();
		}

		static GameObject Intersection(int id)
		{
			IWIntersection cell = Cell<IWIntersection>("Intersection", id, AllSides, IWDestinationType.IWDestination1);
			GameObject go = cell.gameObject;
			cell.N2S = Arrow(go, "N2S");
			cell.S2N = Arrow(go, "S2N");
			cell.E2W = Arrow(go, "E2W");
			cell.W2E = Arrow(go, "W2E");
			cell.N2E = Arrow(go, "N2E");
			cell.N2W = Arrow(go, "N2W");
			cell.S2W = Arrow(go, "S2W");
			cell.S2E = Arrow(go, "S2E");
			cell.E2N = Arrow(go, "E2N");
			cell.E2S = Arrow(go, "E2S");
			cell.W2N = Arrow(go, "W2N");
			cell.W2S = Arrow(go, "W2S");
			TrafficScene.Lights(cell);
			return go;
		}

		// The depot's truck comes out on the southbound lane, facing south.
		static GameObject FireDepotCell()
		{
			IWFireDepotCell cell = Cell<IWFireDepotCell>("FireDepotCell", 16, AllSides, IWDestinationType.IWDestination3);
			GameObject go = cell.gameObject;
			cell.Spawn = Obj("Spawn", go).transform;
			cell.Spawn.localPosition = new Vector3(35f, 0f, Lane);
			cell.Spawn.localEulerAngles = new Vector3(0f, 270f, 0f);
			cell.StraightEntry = IWDirection.IWNorth;
			cell.StraightExit = IWDirection.IWSouth;
			cell.TurnRightEntry = IWDirection.IWEast;
			cell.TurnRightExit = IWDirection.IWWest;
			cell.EnterTurnRight = Arrow(go, "EnterTurnRight");
			cell.EnterTurnLeft = Arrow(go, "EnterTurnLeft");
			cell.EnterStraight = Arrow(go, "EnterStraight");
			cell.ExitTurnRight = Arrow(go, "ExitTurnRight");
			cell.ExitTurnLeft = Arrow(go, "ExitTurnLeft");
			cell.ExitStraight = Arrow(go, "ExitStraight");
			return go;
		}

		static GameObject FuelStationCell()
		{
			IWFuelStationCell cell = Cell<IWFuelStationCell>("FuelStationCell", 17, AllSides, IWDestinationType.IWDestination4);
			GameObject go = cell.gameObject;
			cell.RightTurnEntry = IWDirection.IWNorth;
			cell.EnterRightArrow = Arrow(go, "EnterRightArrow");
			cell.EnterLeftArrow = Arrow(go, "EnterLeftArrow");
			cell.ExitRightArrow = Arrow(go, "ExitRightArrow");
			cell.ExitLeftArrow = Arrow(go, "ExitLeftArrow");
			return go;
		}

		// A cell with its ground, one entry and one exit lane on each open side, each entry leading to the exits
		// of the other sides (a dead end turns back), and one destination slot of the given type. Where roads cross,
		// the straight road through the cell (North-South first) has the right of way: an entry from another side
		// gives way while cars cross on it (a car is registered on the exit it drives to).
		static T Cell<T>(string name, int id, IWDirection exits, IWDestinationType destination) where T : IWCell
		{
			GameObject go = new GameObject(name);
			T cell = go.AddComponent<T>();
			cell.PrefabId = id;
			cell.Exits = exits;
			cell.Destinations = new[] { new IWDestination { Type = destination, AccessFrom = AllSides } };
			GameObject ground = Obj("Ground", go);
			ground.layer = GroundLayer;
			BoxCollider box = ground.AddComponent<BoxCollider>();
			box.center = new Vector3(0f, -0.5f, 0f);
			box.size = new Vector3(108f, 1f, 108f);

			var entries = new List<TrafficWaypoint>();
			var outs = new List<TrafficWaypoint>();
			var sides = new List<IWDirection>();
			foreach (IWDirection side in new[] { IWDirection.IWNorth, IWDirection.IWSouth, IWDirection.IWWest, IWDirection.IWEast })
			{
				if (!cell.IsExit(side))
					continue;
				// The lane into the cell keeps to the right of the road's middle, and so does the lane out.
				Vector3 inward = -Outward(side);
				Vector3 right = new Vector3(inward.z, 0f, -inward.x);
				TrafficWaypoint entry = Waypoint(go, side + "Entry", Outward(side) * Edge + right * Lane, inward);
				TrafficWaypoint exit = Waypoint(go, side + "Exit", Outward(side) * Edge - right * Lane, -inward);
				Lanes(cell, side, true)[0] = entry;
				Lanes(cell, side, false)[0] = exit;
				entry.Opposite = exit;
				exit.Opposite = entry;
				entries.Add(entry);
				outs.Add(exit);
				sides.Add(side);
			}
			for (int i = 0; i < entries.Count; i++)
			{
				List<TrafficWaypoint> others = outs.FindAll(e => e != outs[i]);
				entries[i].Destinations = (others.Count > 0 ? others : outs).ToArray();
				// A lane that can only turn signals it.
				float turn = TrafficLogic.SidedAngle(entries[i].transform.forward, entries[i].Destinations[0].transform.forward);
				if (entries[i].Destinations.Length == 1 && Mathf.Abs(turn) > 45f)
					entries[i].Turn = turn > 0f ? TurnDirection.Right : TurnDirection.Left;
			}
			IWDirection road = cell.IsExit(IWDirection.IWNorth) && cell.IsExit(IWDirection.IWSouth) ? IWDirection.IWNorth | IWDirection.IWSouth
				: cell.IsExit(IWDirection.IWWest) && cell.IsExit(IWDirection.IWEast) ? IWDirection.IWWest | IWDirection.IWEast : IWDirection.IWNone;
			TrafficWaypoint[] crossing = outs.FindAll(e => (road & sides[outs.IndexOf(e)]) != 0).ToArray();
			for (int i = 0; i < entries.Count; i++)
				if (road != IWDirection.IWNone && (road & sides[i]) == 0)
					entries[i].AdditionalPriorities = crossing;
			return cell;
		}

		static Vector3 Outward(IWDirection side)
		{
			// North is +X, West is +Z.
			switch (side)
			{
				case IWDirection.IWNorth: return Vector3.right;
				case IWDirection.IWSouth: return Vector3.left;
				case IWDirection.IWWest: return Vector3.forward;
				default: return -Vector3.forward;
			}
		}

		static TrafficWaypoint[] Lanes(IWCell cell, IWDirection side, bool entries)
		{
			switch (side)
			{
				case IWDirection.IWNorth: return entries ? cell.TrafficNorthEntries : cell.TrafficNorthExits;
				case IWDirection.IWSouth: return entries ? cell.TrafficSouthEntries : cell.TrafficSouthExits;
				case IWDirection.IWWest: return entries ? cell.TrafficWestEntries : cell.TrafficWestExits;
				default: return entries ? cell.TrafficEastEntries : cell.TrafficEastExits;
			}
		}

		// A waypoint facing along the lane, with a trigger across the lane that vehicles drive through.
		static TrafficWaypoint Waypoint(GameObject cell, string name, Vector3 position, Vector3 heading)
		{
			GameObject go = Obj(name, cell);
			go.transform.localPosition = position;
			go.transform.localRotation = Quaternion.LookRotation(heading);
			BoxCollider trigger = go.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.size = new Vector3(2f * Lane, 4f, 2f);
			TrafficWaypoint tw = go.AddComponent<TrafficWaypoint>();
			tw.AdditionalPriorities = new TrafficWaypoint[0];
			return tw;
		}

		// An arrow shown over the road when the route turns there.
		static GameObject Arrow(GameObject cell, string name)
		{
			GameObject go = Marker(name, cell);
			go.transform.localPosition = new Vector3(0f, 2.9f, 0f);
			go.SetActive(false);
			return go;
		}

		// A blank placeholder for a model.
		internal static GameObject Marker(string name, GameObject parent = null)
		{
			GameObject go = Obj(name, parent);
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			return go;
		}

		// The asset prefabs the map places, by PrefabId: 1 fire depot, 2 fuel station, 3 hydrant, 4 toll gate,
		// 6 street light, 10 to 12 fire sites.
		static GameObject[] Assets()
		{
			return new[]
			{
				EngineHost.Prefab(() =>
				{
					IWFireDepot depot = Asset<IWFireDepot>("FireDepot", 1, IWAssetType.Building, new Vector3(16f, 4f, 22f));
					depot.gameObject.AddComponent<FireDepotTrigger>();
					return depot.gameObject;
				}),
				EngineHost.Prefab(() => Asset<IWFuelStation>("FuelStation", 2, IWAssetType.Building, new Vector3(20f, 4f, 20f)).gameObject),
				EngineHost.Prefab(() => Asset<IWWaterHydrant>("Hydrant", 3, IWAssetType.Misc, new Vector3(20f, 4f, 20f)).gameObject),
				EngineHost.Prefab(TollGate),
				EngineHost.Prefab(() => Asset<IWAsset>("Carwash", 5, IWAssetType.Building, new Vector3(20f, 4f, 20f)).gameObject.AddComponent<CarwashTrigger>().gameObject),
				EngineHost.Prefab(() =>
				{
					IWStreetLight light = Asset<IWStreetLight>("StreetLight", 6, IWAssetType.Misc, Vector3.zero);
					// Drawn by distance: shown as the truck comes near, it lights up by the time of day then.
					light.DrawDistance = IWDrawDistance.Medium;
					Obj("Lamp", light.gameObject).AddComponent<Light>();
					return light.gameObject;
				}),
				FireSite.Prefab(10, FireCategory.eSimple), FireSite.Prefab(11, FireCategory.eNormal), FireSite.Prefab(12, FireCategory.eDifficult)
			};
		}

		// An asset with a trigger of the given size around it (none for a zero size).
		static T Asset<T>(string name, int id, IWAssetType type, Vector3 trigger) where T : IWAsset
		{
			GameObject go = Marker(name);
			T asset = go.AddComponent<T>();
			asset.PrefabId = id;
			asset.Type = type;
			if (trigger != Vector3.zero)
			{
				BoxCollider box = go.AddComponent<BoxCollider>();
				box.isTrigger = true;
				box.size = trigger;
				box.center = new Vector3(0f, trigger.y / 2f, 0f);
			}
			return asset;
		}

		// A barrier across the road that swings up when the gate opens.
		static GameObject TollGate()
		{
			IWTollGate gate = Asset<IWTollGate>("TollGate", 4, IWAssetType.Misc, new Vector3(30f, 4f, 20f));
			gate.Gate = Marker("Barrier").transform;
			gate.Gate.SetParent(gate.transform, false);
			gate.GateCollider = gate.Gate.gameObject.AddComponent<BoxCollider>();
			TweenRotation swing = gate.Gate.gameObject.AddComponent<TweenRotation>();
			swing.to = new Vector3(0f, 0f, 80f);
			swing.enabled = false;
			return gate.gameObject;
		}

		// The HUD: GameMenuHelper's buttons, labels and dialogs. Funds and water share one panel slot, water first.
		static GameMenuHelper Hud(GameObject hud)
		{
			GameMenuHelper gmh = hud.AddComponent<GameMenuHelper>();
			gmh.UIBase = hud.AddComponent<UIWidget>();
			gmh.ExitButton = Button(hud, "ExitButton", null);
			gmh.QuitConfirm = Obj("QuitConfirm", hud);
			gmh.QuitYes = Button(gmh.QuitConfirm, "QuitYes", null, "Yes");
			gmh.QuitNo = Button(gmh.QuitConfirm, "QuitNo", null, "No");
			gmh.QuitConfirm.SetActive(false);
			gmh.HelpButton = Button(hud, "HelpButton", null);
			gmh.DriverCamera = Button(hud, "DriverCamera", null);
			gmh.CameraName = Label(gmh.DriverCamera.gameObject, "CameraName");
			gmh.DevCompleteMission = Button(hud, "DevCompleteMission", null);
			gmh.Headlights = Button(hud, "Headlights", null);
			gmh.HeadlightBeam = Button(hud, "HeadlightBeam", null, "");
			gmh.HeadlightBeam.gameObject.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { gmh.HeadlightBeam.GetComponentInChildren<UILabel>(true) };
			gmh.HeadlightBeam.gameObject.SetActive(false);
			gmh.GPS = Button(hud, "GPS", null);
			TweenColor pulse = gmh.GPS.gameObject.AddComponent<TweenColor>();
			pulse.to = Color.red;
			pulse.enabled = false;
			gmh.MinimapBtn = Button(hud, "MinimapBtn", null);
			gmh.Debug = Label(hud, "Debug");
			gmh.RouteDistance = Label(hud, "RouteDistance");
			gmh.RouteDistance.gameObject.AddComponent<TweenScale>().enabled = false;
			gmh.RouteDistance.gameObject.SetActive(false);
			GameObject funds = Obj("FundsPanel", hud);
			gmh.TWFunds = Grower(funds);
			gmh.Funds = Label(funds, "Funds");
			Grower(gmh.Funds.gameObject);
			funds.SetActive(false);
			GameObject water = Obj("WaterPanel", hud);
			gmh.TWWater = Grower(water);
			water.AddComponent<UISlider>();
			gmh.WaterAmount = Label(water, "WaterAmount");
			Grower(gmh.WaterAmount.gameObject);
			gmh.Fuel = Sprite(Obj("FuelGauge", hud), "Fuel");
			gmh.Speed = Label(hud, "Speed");
			gmh.Network = Obj("Network", hud);
			gmh.CruiseControl = Button(hud, "CruiseControl", null);
			gmh.Wipers = Button(hud, "Wipers", null);
			gmh.BeaconsBtn = Button(hud, "BeaconsBtn", null);
			gmh.ParkingBrakeParent = Obj("ParkingBrakeParent", hud);
			gmh.ParkingBrake = Button(gmh.ParkingBrakeParent, "ParkingBrake", null, "P");
			gmh.AdjustSeatBtn = Button(hud, "AdjustSeatBtn", null);
			// Shown where their service is.
			gmh.FuelBtn = Button(hud, "FuelBtn", null);
			gmh.TollBtn = Button(hud, "TollBtn", null);
			gmh.CarwashBtn = Button(hud, "CarwashBtn", null);
			gmh.FireBtn = Button(hud, "FireBtn", null);
			gmh.HydrantBtn = Button(hud, "HydrantBtn", null);
			gmh.DepotBtn = Button(hud, "DepotBtn", null);
			foreach (UIButton b in new[] { gmh.FuelBtn, gmh.TollBtn, gmh.CarwashBtn, gmh.FireBtn, gmh.HydrantBtn, gmh.DepotBtn })
				b.gameObject.SetActive(false);

			GameObject dialogs = Obj("Dialogs", hud);
			gmh.BuyFuel = BuyFuel(dialogs);
			gmh.Help = Service<HelpUI>(dialogs, "HelpUI", "Help");
			gmh.Toll = Service<TollUI>(dialogs, "TollUI", "Toll");
			gmh.Carwash = Service<CarwashUI>(dialogs, "CarwashUI", "Carwash");
			gmh.Reward = Reward(dialogs);
			gmh.SimpleGPS = Gps(dialogs);
			gmh.AdjustSeat = Seat(dialogs);
			gmh.Fire = FireView(hud);
			return gmh;
		}

		static TweenScale Grower(GameObject go)
		{
			TweenScale ts = go.AddComponent<TweenScale>();
			ts.from = Vector3.one;
			ts.to = Vector3.one;
			ts.duration = 0.2f;
			ts.enabled = false;
			return ts;
		}

		// A paid service dialog (car wash, help, toll): pay, watch an ad, or cancel.
		static T Service<T>(GameObject parent, string name, string prefix) where T : CarwashUI
		{
			T ui = Dialog<T>(parent, name);
			ui.PayLbl = Button(ui.gameObject, prefix + "Pay", ui.OnBuyMoney, "").GetComponentInChildren<UILabel>(true);
			ui.AdLbl = Button(ui.gameObject, prefix + "Ad", ui.OnBuyAds, "").GetComponentInChildren<UILabel>(true);
			Button(ui.gameObject, prefix + "Cancel", ui.OnBuyCancel, "Cancel");
			return ui;
		}

		static RewardUI Reward(GameObject parent)
		{
			RewardUI ui = Dialog<RewardUI>(parent, "RewardUI");
			ui.Reward = Counter(ui.gameObject, "RewardValue");
			ui.Water = Counter(ui.gameObject, "WaterValue");
			ui.Unlocks = Counter(ui.gameObject, "UnlocksValue");
			ui.AdLbl = Button(ui.gameObject, "RewardBonus", ui.OnBonus, "").GetComponentInChildren<UILabel>(true);
			ui.Emergency = Button(ui.gameObject, "NextEmergency", ui.OnNavigateEmergency, "");
			ui.Emergency.gameObject.AddComponent<Tag>();
			ui.Emergency.gameObject.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { ui.Emergency.GetComponentInChildren<UILabel>(true), Sprite(ui.Emergency.gameObject, "Icon") };
			Button(ui.gameObject, "RewardOk", ui.OnOk, "OK");
			return ui;
		}

		// A number that counts up on its label.
		static ProgressScroller Counter(GameObject parent, string name)
		{
			UILabel label = Label(parent, name);
			Grower(label.gameObject);
			ProgressScroller ps = label.gameObject.AddComponent<ProgressScroller>();
			ps.ActiveValue = label;
			return ps;
		}

		// The GPS panel: a button for each of four fires, the fuel station, the depot, and the count of new items.
		static SimpleGPSUI Gps(GameObject parent)
		{
			SimpleGPSUI ui = Dialog<SimpleGPSUI>(parent, "SimpleGPSUI");
			ui.FireEmergencies = new UIButton[4];
			for (int i = 0; i < 4; i++)
			{
				UIButton b = Button(ui.gameObject, "Fire" + (i + 1), ui.OnNavigateFire, "");
				b.gameObject.AddComponent<Tag>();
				b.gameObject.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { b.GetComponentInChildren<UILabel>(true), Sprite(b.gameObject, "Icon") };
				ui.FireEmergencies[i] = b;
			}
			ui.NewItems = Label(ui.gameObject, "NewItems");
			Button(ui.gameObject, "NavigateFuel", ui.OnNavigateFuel, "Fuel station");
			Button(ui.gameObject, "NavigateDepot", ui.OnNavigateDepot, "Fire depot");
			Button(ui.gameObject, "GPSCancel", ui.OnCancel, "Close");
			return ui;
		}

		static AdjustSeatUI Seat(GameObject parent)
		{
			AdjustSeatUI ui = Dialog<AdjustSeatUI>(parent, "AdjustSeatUI");
			ui.UpDown = Slider(ui.gameObject, "SeatUpDown", ui.OnSliderUpDown);
			ui.FwdBck = Slider(ui.gameObject, "SeatFwdBck", ui.OnSliderFwdBck);
			ui.LeftRight = Slider(ui.gameObject, "SeatLeftRight", ui.OnSliderLeftRight);
			Button(ui.gameObject, "SeatContinue", ui.OnContinue, "Continue");
			Button(ui.gameObject, "SeatReset", ui.OnReset, "Reset");
			return ui;
		}

		// The on-foot view of a fire fight: the aim and move knobs on their pads, the water button, a health
		// text for each fire, the progress and the close button.
		static FireUI FireView(GameObject hud)
		{
			GameObject go = Obj("FireUI", hud);
			go.SetActive(false);
			FireUI ui = go.AddComponent<FireUI>();
			ui.AimKnob = Knob(go, "AimPad", "AimKnob");
			ui.MoveKnob = Knob(go, "MovePad", "MoveKnob");
			ui.WaterBtn = Button(go, "Water", ui.OnWater).gameObject;
			ui.WaterBtn.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { ui.WaterBtn.GetComponent<UISprite>() };
			ui.HealthTarget = new UIFollowTarget[3];
			ui.HealthText = new HUDText[3];
			for (int i = 0; i < 3; i++)
			{
				GameObject h = Obj("Health" + (i + 1), go);
				ui.HealthTarget[i] = h.AddComponent<UIFollowTarget>();
				ui.HealthText[i] = h.AddComponent<HUDText>();
			}
			ui.ProgressLbl = Label(go, "Progress");
			ui.CloseBtn = Button(go, "CloseFire", ui.OnClose, "Close").gameObject;
			return ui;
		}

		static GameObject Knob(GameObject parent, string pad, string knob)
		{
			UISprite p = Sprite(parent, pad);
			p.width = 200;
			p.height = 200;
			return Sprite(p.gameObject, knob).gameObject;
		}

		// The fire fighter on foot: its view camera, the hose's water jets and muzzle, and the water sound.
		static FPSMovement FPSCharacter()
		{
			GameObject go = Obj("FPSCharacter", null);
			go.AddComponent<CharacterController>();
			FPSMovement fps = go.AddComponent<FPSMovement>();
			fps._animator = go.AddComponent<Animator>();
			fps._view = Obj("View", go).transform;
			fps._view.localPosition = new Vector3(0f, 1.7f, 0f);
			fps._view.gameObject.AddComponent<Camera>();
			GameObject hose = Obj("Hose", fps._view.gameObject);
			// The jet: 150 drops a second, which hit what they reach.
			ParticleSystem jet = Obj("Water", hose).AddComponent<ParticleSystem>();
			jet.emissionRate = 150f;
			ParticleSystem.CollisionModule collision = jet.collision;
			collision.enabled = true;
			fps.WaterSystems = new[] { jet };
			fps.HoseMuzzle = Obj("Muzzle", hose).AddComponent<ParticleSystem>();
			fps.WaterAudio = go.AddComponent<AudioSource>();
			go.AddComponent<FireHandsAnimHelper>();
			go.SetActive(false);
			return fps;
		}

		// The on-screen controls, one set for each InputMode (the first commit holds only the wheel's input class):
		// the wheel and pedals, turn signals, horn, and the gear controls of each gearbox.
		static PlayerInput[] Inputs(GameObject hud)
		{
			var inputs = new PlayerInput[4];
			for (int i = 0; i < inputs.Length; i++)
			{
				GameObject go = Obj(((InputMode)i).ToString().Substring(1) + "Input", hud);
				WheelPlayerInput pi = go.AddComponent<WheelPlayerInput>();
				pi.WheelObject = Sprite(go, "Wheel").gameObject;
				pi.AccelObject = Sprite(go, "Accelerator").gameObject;
				pi.BrakeObject = Sprite(go, "Brake").gameObject;
				pi.DirLeft = Button(go, "DirLeft", pi.OnDirLeft).gameObject;
				pi.DirRight = Button(go, "DirRight", pi.OnDirRight).gameObject;
				pi.Horn = Sprite(go, "Horn").gameObject;
				pi.Gearboxes = new[] { Obj("Automatic", go), Obj("SemiAuto", go), Obj("Manual", go) };
				pi.SemiautoDrive = Button(pi.Gearboxes[1], "SemiautoDrive", pi.OnDrive, "D").gameObject;
				pi.SemiautoReverse = Button(pi.Gearboxes[1], "SemiautoReverse", pi.OnReverse, "R").gameObject;
				pi.Gears = new GameObject[6];
				for (int g = 0; g < 6; g++)
				{
					UIButton b = TagButton(pi.Gearboxes[2], g < 5 ? "Gear" + (g + 1) : "GearR", g < 5 ? g : -1, pi.OnGear);
					Label(b.gameObject, "Label");
					b.gameObject.AddComponent<BoxCollider>();
					pi.Gears[g] = b.gameObject;
				}
				inputs[i] = pi;
			}
			return inputs;
		}
	}
}
