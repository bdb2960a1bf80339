// The scene "IW_Traffic" (WorldScene.TrafficLevel), which the world loads over itself while traffic is on, built from
// the real classes of src/: the TrafficSystem with its pool of cars, physics cars (TrafficLogic on EVP's
// VehicleController) and kinematic ones (SimpleTraffic). Also the parts of the world's prefabs that traffic and
// pedestrians use: the lights of a crossing (TrafficManager cycling TrafficLight) and the pedestrians (IWNPCMovement).
using UnityEngine;
using UnityEngine.AI;
using static Player.MenuScene;

namespace Player
{
	public static class TrafficScene
	{
		// The cars' layer: they see each other (and no waypoint trigger) on it.
		const int TrafficLayer = 13;
		const int PedestrianLayer = 10;
		// The road's ground colliders (WorldScene).
		const int GroundLayer = 12;
		// A car's box, and how far ahead of its bumper it looks and measures the distance to its waypoint: it stops
		// within 1 unit of a red light's waypoint, before its box (turned, it is wider) reaches that waypoint's trigger.
		static readonly Vector3 CarSize = new Vector3(1.8f, 1.5f, 4.2f);
		const float LookAhead = 2f;
		const float GroundOffset = 0.5f;

		public static void Build()
		{
			TrafficSystem ts = Obj("TrafficSystem", null).AddComponent<TrafficSystem>();
			ts.AutoStart = true;
			ts.Ground = 1 << GroundLayer;
			ts.BodyColors = new[] { GameData.Mat("White", Color.white), GameData.Mat("Blue", Color.blue), GameData.Mat("Grey", Color.grey), GameData.Mat("Green", Color.green) };
			// One car for each of the system's slots, two of them kinematic.
			var cars = new GameObject[ts.VehicleLimit];
			for (int i = 0; i < cars.Length; i++)
				cars[i] = i < 2 ? SimpleCar(ts.gameObject, "SimpleCar" + (i + 1)) : Car(ts.gameObject, "Car" + (i - 1));
			ts.Vehicles = cars;
		}

		// A physics car: the EVP controller driven by TrafficLogic.
		static GameObject Car(GameObject parent, string name)
		{
			GameObject go = Body(parent, name);
			TrafficLogic car = go.AddComponent<TrafficLogic>();
			car.GroundOffset = GroundOffset;
			car.Traffic = 1 << TrafficLayer;
			car.RaycastOrigin = Point(go, "RaycastOrigin", 0f);
			car.Suspendables = new GameObject[0];
			car.Body = go.transform.Find("Body").GetComponent<Renderer>();
			car.BrakeLight = Lamp(go, "BrakeLight");
			car.TurnLeftLight = Lamp(go, "TurnLeftLight");
			car.TurnRightLight = Lamp(go, "TurnRightLight");
			return go;
		}

		// A kinematic car: SimpleTraffic moves it along the ground with three rays ahead.
		static GameObject SimpleCar(GameObject parent, string name)
		{
			GameObject go = Body(parent, name);
			SimpleTraffic car = go.AddComponent<SimpleTraffic>();
			car.GroundOffset = GroundOffset;
			car.Ground = 1 << GroundLayer;
			car.Traffic = 1 << TrafficLayer;
			car.RaycastOrigin = Point(go, "RaycastOrigin", 0f);
			car.Raycast1 = Point(go, "Raycast1", -CarSize.x / 2f);
			car.Raycast2 = Point(go, "Raycast2", CarSize.x / 2f);
			car.Wheels = new Transform[4];
			for (int i = 0; i < 4; i++)
			{
				car.Wheels[i] = Obj("Wheel" + i, go).transform;
				car.Wheels[i].localPosition = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, -0.2f, i < 2 ? 1.3f : -1.3f);
			}
			car.Body = go.transform.Find("Body").GetComponent<Renderer>();
			car.Body.gameObject.AddComponent<SimpleTrafficHelper>();
			car.BrakeLight = Lamp(go, "BrakeLight");
			car.TurnLeftLight = Lamp(go, "TurnLeftLight");
			car.TurnRightLight = Lamp(go, "TurnRightLight");
			return go;
		}

		// The body on the traffic layer, with its paint in material slot 1 (where the system puts a colour).
		static GameObject Body(GameObject parent, string name)
		{
			GameObject go = Obj(name, parent);
			go.layer = TrafficLayer;
			go.AddComponent<Rigidbody>().mass = 1200f;
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = CarSize;
			box.center = new Vector3(0f, CarSize.y / 2f - GroundOffset, 0f);
			GameObject body = Obj("Body", go);
			body.AddComponent<MeshFilter>();
			body.AddComponent<MeshRenderer>().sharedMaterials = new[] { GameData.Mat("Glass", Color.black), GameData.Mat("Paint", Color.white) };
			return go;
		}

		static Transform Point(GameObject car, string name, float x)
		{
			Transform t = Obj(name, car).transform;
			t.localPosition = new Vector3(x, CarSize.y / 2f - GroundOffset, CarSize.z / 2f + LookAhead);
			return t;
		}

		static Renderer Lamp(GameObject parent, string name)
		{
			MeshRenderer r = WorldScene.Marker(name, parent).GetComponent<MeshRenderer>();
			r.sharedMaterials = new[] { GameData.Mat(name, Color.yellow) };
			return r;
		}

		/// <summary>
		/// The lights of a crossing cell: a light at the roadside of each entry; the North-South entries are one
		/// set, the West-East entries the other, and the manager holds the other set's entries at Stop.
		/// </summary>
		public static void Lights(IWCell cell)
		{
			TrafficManager tm = cell.gameObject.AddComponent<TrafficManager>();
			tm.Sets = new[] { Set(cell.TrafficNorthEntries[0], cell.TrafficSouthEntries[0]), Set(cell.TrafficWestEntries[0], cell.TrafficEastEntries[0]) };
		}

		static TrafficSet Set(params TrafficWaypoint[] entries)
		{
			var lights = new TrafficLight[entries.Length];
			for (int i = 0; i < entries.Length; i++)
			{
				Transform entry = entries[i].transform;
				lights[i] = Obj(entry.name + "Light", entry.parent.gameObject).AddComponent<TrafficLight>();
				lights[i].transform.localPosition = entry.localPosition + entry.localRotation * new Vector3(3.5f, 0f, 0f);
				lights[i].transform.localRotation = entry.localRotation;
				lights[i].Red = Lamp(lights[i].gameObject, "Red").gameObject;
				lights[i].Yellow = Lamp(lights[i].gameObject, "Yellow").gameObject;
				lights[i].Green = Lamp(lights[i].gameObject, "Green").gameObject;
			}
			return new TrafficSet { Lights = lights, Waypoints = entries };
		}

		/// <summary>
		/// The pedestrians the cells spawn: a walker on its character controller, animated by the locomotion
		/// controller, waving at the camera when idle, with its skeleton (the ragdoll) and the trigger a vehicle
		/// hits. The navigation agent's parts ride along switched off (NPCAgent dresses the walker when it wakes).
		/// </summary>
		public static GameObject[] Pedestrians()
		{
			return new[] { EngineHost.Prefab(Pedestrian) };
		}

		static GameObject Pedestrian()
		{
			GameObject go = new GameObject("Pedestrian");
			go.layer = PedestrianLayer;
			CharacterController cc = go.AddComponent<CharacterController>();
			cc.radius = 0.3f;
			cc.height = 1.8f;
			cc.center = new Vector3(0f, 0.9f, 0f);
			// Kinematic: it carries the triggers' hits to the walker's script.
			go.AddComponent<Rigidbody>().isKinematic = true;
			go.AddComponent<Animator>();
			GameObject body = Obj("Body", go);
			body.AddComponent<SkinnedMeshRenderer>().sharedMaterials = new[] { GameData.Mat("Skin", Color.white), GameData.Mat("Clothes", Color.grey) };
			GameObject hips = Obj("Hips", go);
			hips.tag = "Skeleton";
			hips.layer = PedestrianLayer;
			hips.transform.localPosition = new Vector3(0f, 1f, 0f);
			hips.AddComponent<Rigidbody>();
			BoxCollider hit = Obj("HitTrigger", go).AddComponent<BoxCollider>();
			hit.isTrigger = true;
			hit.size = new Vector3(0.8f, 1.8f, 0.8f);
			hit.center = new Vector3(0f, 0.9f, 0f);

			IWNPCMovement npc = go.AddComponent<IWNPCMovement>();
			npc.Wave = true;
			npc.HitTrigger = hit;
			npc.Skins = new[] { GameData.Mat("Light", new Color(1f, 0.85f, 0.7f)), GameData.Mat("Dark", new Color(0.45f, 0.3f, 0.2f)) };
			npc.Clothes = new[] { GameData.Mat("Red", Color.red), GameData.Mat("Blue", Color.blue), GameData.Mat("Green", Color.green) };
			go.AddComponent<RagdollHelper>();
			body.AddComponent<NPCHelper>().NPC = npc;
			go.AddComponent<NavMeshAgent>().enabled = false;
			NPCAgent agent = go.AddComponent<NPCAgent>();
			agent.Destinations = new Transform[0];
			agent.enabled = false;
			return go;
		}
	}
}
