// The GameData prefab: the `_GameData_` catalogue of vehicles (with paints, wheels, pumps, upgrades and,
// on their prefabs, accessories) and depot mods, with IDs, prices and unlock values, as the scenes use it.
using UnityEngine;

namespace Player
{
	public static class GameData
	{
		static GameObject _prefab;

		// Built once per engine run (EngineHost.Reset destroys it).
		public static GameObject Prefab
		{
			get
			{
				// `!_prefab` uses Unity's null test, so a catalogue destroyed by EngineHost.Reset
				// also counts as missing and is rebuilt on the next read. Both GameData.Prefab
				// reads in MenuScene.Build therefore get the same object.
				if (!_prefab)
					_prefab = EngineHost.Prefab(Create);
				return _prefab;
			}
		}

		/// <summary>
		/// Builds the whole catalogue under one root. The order matters only where one entry
		/// depends on another: the furnace is created before Grapple so it can be passed as
		/// Grapple's dependency.
		/// </summary>
		static GameObject Create()
		{
			GameObject root = new GameObject("_GameData_");
			root.AddComponent<GameDataProperties>();
			// The arguments are ID, name, price, fuel tank, water capacity, n and factory colour.
			// n (1 to 4) sets each vehicle's item ID block and scales its prices: the Pumper's
			// parts take IDs 101 to 145, the Pickup's 401 to 445.
			Vehicle(root, 0, "Pumper", 0, 100f, 3200f, 1, new Color(0.8f, 0.1f, 0.1f));
			Vehicle(root, 1, "Tanker", 25000, 150f, 5000f, 2, new Color(0.9f, 0.9f, 0.2f));
			// This is the one vehicle given an IAPId, which is set on the returned properties
			// after construction. Its price of -1 is passed as is.
			VehicleProperties rescue = Vehicle(root, 2, "Rescue", -1, 120f, 2000f, 3, new Color(0.2f, 0.3f, 0.8f));
			rescue.IAPId = "rescue";
			Vehicle(root, 3, "Pickup", 4000, 100f, 1500f, 4, new Color(0.3f, 0.3f, 0.3f));
			// The arguments are ID, name, price, unlock value, dependency, burn modifier and
			// capacity modifier. Depot IDs 901 to 903 lie above the highest vehicle item ID, 445,
			// so they never collide.
			Depot(root, 901, "Extinguisher Rack", 3000, 0, null, 0.1f, 1f);
			DepotProperties furnace = Depot(root, 902, "Furnace", 8000, 5, null, 0.25f, 1.25f);
			Depot(root, 903, "Grapple", 15000, 10, furnace, 0.5f, 1.25f);
			return root;
		}

		// Item IDs: 0 is each vehicle's default part, others are unique per vehicle (n is 1 to 4). A new
		// vehicle holds 100 litres of fuel (VehicleProperties), so no tank is smaller.
		static VehicleProperties Vehicle(GameObject root, int id, string name, int price, float tank, float water, int n, Color color)
		{
			GameObject go = MenuScene.Obj(name, root);
			VehicleProperties vp = go.AddComponent<VehicleProperties>();
			vp.ID = id;
			vp.Name = name;
			vp.Price = price;
			vp.Tank = tank;
			vp.WaterCapacity = water;
			// Flow rises with n: 10 for the Pumper, 20 for the Tanker, 30 for Rescue and 40 for
			// the Pickup.
			vp.LPS = 10f * n;
			// Fuel consumption is 60 + 20n, from 80 for the Pumper up to 140 for the Pickup. Every
			// vehicle shares one four-point torque curve, which peaks at 700 at 2000 rpm.
			vp.Engine = Engine(60f + 20f * n, new[] { 1000f, 2000f, 3000f, 4000f }, new[] { 500f, 700f, 650f, 500f });
			// The gear list is a negative ratio, a zero ratio and four positive ratios, with a
			// final drive of 4 and a shift time of 0.5. The Six Speed upgrade below keeps the
			// first two and has six positive ratios.
			vp.Gearbox = Gearbox(new[] { -4f, 0f, 4.5f, 2.6f, 1.6f, 1f }, 4f, 0.5f);
			// The lambda captures name and n, so each vehicle's body is built by EngineHost.Prefab
			// from that vehicle's own values.
			vp.Prefab = EngineHost.Prefab(() => VehiclePrefab(name, n));

			GameObject paints = MenuScene.Obj("Paints", go);
			// The custom paint has the same ID and price of 2500 on every vehicle, unlike the
			// n-based paints below.
			vp.CustomPaint = Paint(paints, Globals.CustomPaintId, "Custom", 2500, Color.white);
			Paint(paints, 0, "Factory", 0, color);
			Paint(paints, n * 100 + 1, "White", 1500 * n, Color.white);
			// Only the vehicle with n == 1 gets an IAPId for Lime; on the other vehicles it is set
			// to null.
			Paint(paints, n * 100 + 2, "Lime", 2500 * n, new Color(0.6f, 0.9f, 0.2f)).IAPId = n == 1 ? "lime" : null;

			GameObject wheels = MenuScene.Obj("Wheels", go);
			Wheel(wheels, 0, "Steel", 0);
			Wheel(wheels, n * 100 + 11, "Alloy", 2000 * n);
			Wheel(wheels, n * 100 + 12, "Chrome", 4000 * n);

			GameObject pumps = MenuScene.Obj("Pumps", go);
			// The pumps form a chain: High Pressure needs Dual Turbine, which needs New Hoses.
			// Each is created before the one that names it, adding 5, 10 and 20 litres per second.
			PumpProperties hoses = Pump(pumps, n * 100 + 21, "New Hoses", 1500 * n, 5f, null);
			PumpProperties turbine = Pump(pumps, n * 100 + 22, "Dual Turbine", 3000 * n, 10f, hoses);
			Pump(pumps, n * 100 + 23, "High Pressure", 9000 * n, 20f, turbine);

			GameObject upgrades = MenuScene.Obj("Upgrades", go);
			UpgradeProperties turbo = Upgrade(upgrades, n * 100 + 31, "Turbo", 5000 * n, null, 0f);
			// The Turbo carries its own small engine data (consumption 2, torque 60 to 90) rather
			// than a full curve.
			turbo.Engine = Engine(2f, new[] { 1000f, 2000f, 3000f, 4000f }, new[] { 60f, 90f, 90f, 60f });
			UpgradeProperties tank2 = Upgrade(upgrades, n * 100 + 32, "Extra Tank", 2500 * n, null, 40f);
			// Six Speed requires the Turbo. Extra Tank requires nothing and adds 40 to the fuel
			// tank.
			UpgradeProperties gears = Upgrade(upgrades, n * 100 + 33, "Six Speed", 7000 * n, turbo, 0f);
			gears.Gearbox = Gearbox(new[] { -4f, 0f, 4.8f, 3f, 2f, 1.4f, 1f, 0.8f }, 3.8f, 0.35f);
			return vp;
		}

		static GameObject VehiclePrefab(string name, int n)
		{
			GameObject go = new GameObject(name);
			go.tag = "Player";
			// The vehicle's layer: a fire fighter back at the truck looks at layer 11.
			go.layer = 11;
			// Mass grows with n, from 10000 for the Pumper to 16000 for the Pickup.
			go.AddComponent<Rigidbody>().mass = 8000f + 2000f * n;
			go.AddComponent<BoxCollider>().size = new Vector3(2.5f, 3f, 8f);
			go.AddComponent<FuelTank>();
			go.AddComponent<Drivetrain>();
			Axles axles = go.AddComponent<Axles>();
			// The front wheels sit 2.8 forward and the rear wheels 2.5 back, 1.1 to each side, all
			// at height 0.5.
			axles.frontAxle.wheels = new[] { WheelOf(go, "WheelFL", -1.1f, 2.8f), WheelOf(go, "WheelFR", 1.1f, 2.8f) };
			axles.rearAxle.wheels = new[] { WheelOf(go, "WheelRL", -1.1f, -2.5f), WheelOf(go, "WheelRR", 1.1f, -2.5f) };
			GameObject body = MenuScene.Obj("Body", go);
			body.AddComponent<MeshFilter>();
			MeshRenderer bodyRenderer = body.AddComponent<MeshRenderer>();
			bodyRenderer.sharedMaterials = new[] { Mat(null, Color.white) };
			GameObject accessories = MenuScene.Obj("Accessories", go);
			// Each vehicle comes with its beacons (accessory 0 of their kind), which the world's traffic and
			// beacons button read.
			Accessory(accessories, 0, AccessoryType.eBeacons, "Beacons", 0);
			Accessory(accessories, n * 100 + 41, AccessoryType.eExhaust, "Stack Exhaust", 1200 * n);
			Accessory(accessories, n * 100 + 45, AccessoryType.eExhaust, "Twin Exhaust", 1600 * n);
			Accessory(accessories, n * 100 + 42, AccessoryType.eBullbar, "Bullbar", 1800 * n);
			Accessory(accessories, n * 100 + 43, AccessoryType.eBeacons, "LED Beacons", 2400 * n);
			Accessory(accessories, n * 100 + 44, AccessoryType.eSunshade, "Sunshade", 900 * n);
			// What the world reads: the trigger the depot and fires react to, the driving cameras (seat, top,
			// chase), headlamps (low and high beam), horn, signals, reverse lights and the windscreen's rain.
			GameObject trigger = MenuScene.Obj("Trigger", go);
			// The trigger box matches the solid body collider's size, so its overlaps follow the
			// body.
			trigger.tag = "IWTrigger";
			BoxCollider triggerBox = trigger.AddComponent<BoxCollider>();
			triggerBox.isTrigger = true;
			triggerBox.size = new Vector3(2.5f, 3f, 8f);
			TurnSignals signals = go.AddComponent<TurnSignals>();
			signals.DirLeftMat = Mat("DirLeft", Color.yellow);
			signals.DirRightMat = Mat("DirRight", Color.yellow);
			go.AddComponent<ReverseLights>().ReverseMat = Mat("Reverse", Color.white);
			Rain rain = MenuScene.Obj("Rain", go).AddComponent<Rain>();
			rain.Windscreen = MenuScene.Obj("Windscreen", rain.gameObject);
			rain.Mat = Mat("Windscreen", Color.white);
			rain.WipersAnim = MenuScene.Obj("Wipers", rain.gameObject).AddComponent<Animator>();
			rain.RainInCar = rain.gameObject.AddComponent<AudioSource>();
			rain.RainOutside = MenuScene.Obj("Outside", rain.gameObject).AddComponent<AudioSource>();
			VehicleInputManager vim = go.AddComponent<VehicleInputManager>();
			vim.PaintTargets = new Renderer[] { bodyRenderer };
			vim.AccessoryRoot = accessories;
			// The cameras are listed in the order seat, top, chase, and each object carries its
			// own tag.
			vim.DrivingCameras = new[]
			{
				Mount(go, "Seat", "FirstPersonCamera", new Vector3(-0.6f, 2.2f, 2.5f), 0f),
				Mount(go, "Top", "TopCamera", new Vector3(0f, 30f, 0f), 90f),
				Mount(go, "Chase", "FollowCamera", new Vector3(0f, 4f, -12f), 10f)
			};
			vim.Headlamps = new[] { Lamp(go, "LowBeam"), Lamp(go, "HighBeam") };
			vim.ShadowCasters = new Renderer[0];
			vim.InteriorObjects = new[] { MenuScene.Obj("Interior", go) };
			vim.ExteriorObjects = new[] { MenuScene.Obj("Exterior", go) };
			vim.HornAudio = MenuScene.Obj("Horn", go).AddComponent<AudioSource>();
			return go;
		}

		static Transform Mount(GameObject vehicle, string name, string tag, Vector3 position, float pitch)
		{
			GameObject go = MenuScene.Obj(name, vehicle);
			go.tag = tag;
			go.transform.localPosition = position;
			go.transform.localEulerAngles = new Vector3(pitch, 0f, 0f);
			return go.transform;
		}

		static GameObject Lamp(GameObject vehicle, string name)
		{
			GameObject go = MenuScene.Obj(name, vehicle);
			go.AddComponent<Light>();
			// Lamps start switched off, as inactive objects.
			go.SetActive(false);
			return go;
		}

		/// <summary>
		/// `global::` is needed because this class has a method named Wheel, which would otherwise
		/// hide the Wheel type inside the class.
		/// </summary>
		static global::Wheel WheelOf(GameObject vehicle, string name, float x, float z)
		{
			GameObject go = MenuScene.Obj(name, vehicle);
			go.transform.localPosition = new Vector3(x, 0.5f, z);
			global::Wheel w = go.AddComponent<global::Wheel>();
			GameObject model = MenuScene.Obj("Model", go);
			model.AddComponent<MeshFilter>();
			model.AddComponent<MeshRenderer>().sharedMaterials = new[] { Mat(null, Color.white) };
			w.model = model.transform;
			return w;
		}

		static PaintProperties Paint(GameObject parent, int id, string name, int price, Color color)
		{
			PaintProperties p = MenuScene.Obj(name, parent).AddComponent<PaintProperties>();
			p.ID = id;
			p.Name = name;
			p.Price = price;
			p.Mat = Mat(name, color);
			return p;
		}

		static void Wheel(GameObject parent, int id, string name, int price)
		{
			WheelProperties w = MenuScene.Obj(name, parent).AddComponent<WheelProperties>();
			w.ID = id;
			w.Name = name;
			w.Price = price;
			w.FrontMesh = new Mesh();
			w.FrontMesh.name = name;
			// The front and rear slots share one Mesh instance.
			w.RearMesh = w.FrontMesh;
		}

		static PumpProperties Pump(GameObject parent, int id, string name, int price, float lps, PumpProperties dependsOn)
		{
			PumpProperties p = MenuScene.Obj(name, parent).AddComponent<PumpProperties>();
			p.ID = id;
			p.Name = name;
			p.Price = price;
			p.LPS = lps;
			p.DependsOn = dependsOn;
			p.SpriteName = "pump";
			return p;
		}

		static UpgradeProperties Upgrade(GameObject parent, int id, string name, int price, UpgradeProperties dependsOn, float fuelTank)
		{
			UpgradeProperties u = MenuScene.Obj(name, parent).AddComponent<UpgradeProperties>();
			u.ID = id;
			u.Name = name;
			u.Price = price;
			u.DependsOn = dependsOn;
			u.FuelTank = fuelTank;
			return u;
		}

		static void Accessory(GameObject parent, int id, AccessoryType type, string name, int price)
		{
			GameObject go = MenuScene.Obj(name, parent);
			AccessoryProperties a = go.AddComponent<AccessoryProperties>();
			a.ID = id;
			a.Type = type;
			a.Name = name;
			a.Price = price;
			// Only beacon accessories get the AlarmBeacons component, with blue and red materials
			// and lights. This holds for both the default and the LED beacons.
			if (type == AccessoryType.eBeacons)
			{
				AlarmBeacons beacons = go.AddComponent<AlarmBeacons>();
				beacons.BlueBeacon = Mat("BlueBeacon", Color.blue);
				beacons.RedBeacon = Mat("RedBeacon", Color.red);
				beacons.BlueLight = MenuScene.Obj("BlueLight", go).AddComponent<Light>();
				beacons.RedLight = MenuScene.Obj("RedLight", go).AddComponent<Light>();
			}
			// Every accessory starts inactive.
			go.SetActive(false);
		}

		static DepotProperties Depot(GameObject root, int id, string name, int price, int unlock, DepotProperties dependsOn, float burn, float capacity)
		{
			DepotProperties d = MenuScene.Obj(name, root).AddComponent<DepotProperties>();
			d.ID = id;
			d.Name = name;
			d.Price = price;
			d.UnlockValue = unlock;
			d.DependsOn = dependsOn;
			d.BurnModifier = burn;
			d.CapacityModifier = capacity;
			// Spaces are removed, so "Extinguisher Rack" becomes "ExtinguisherRack".
			// MenuScene.Build creates the Depot3D children and the "Mod" toggles from these names.
			d.ObjectName = new[] { name.Replace(" ", "") };
			d.SpriteName = "depot";
			return d;
		}

		/// <summary>
		/// rpm and torque are paired by index, so torque must be at least as long as rpm.
		/// </summary>
		static EngineData Engine(float consumption, float[] rpm, float[] torque)
		{
			EngineData e = ScriptableObject.CreateInstance<EngineData>();
			e.FuelConsumption = consumption;
			e.TorqueCurve = new TorqueCurveData[rpm.Length];
			for (int i = 0; i < rpm.Length; i++)
				e.TorqueCurve[i] = new TorqueCurveData { rpm = rpm[i], torque = torque[i] };
			return e;
		}

		static GearboxData Gearbox(float[] gears, float finalDrive, float shiftTime)
		{
			GearboxData g = ScriptableObject.CreateInstance<GearboxData>();
			// The array passed in is stored directly, not copied.
			g.Gears = gears;
			g.FinalDrive = finalDrive;
			g.ShiftTime = shiftTime;
			return g;
		}

		/// <summary>
		/// Each call makes a new material, so no two parts share one.
		/// </summary>
		internal static Material Mat(string name, Color color)
		{
			Material m = new Material((Shader)null);
			m.name = name;
			m.color = color;
			return m;
		}
	}
}
