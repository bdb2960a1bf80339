// Stand-in for the Unity engine: plain physics (collider bounds, triggers, raycasts against bounds, rigidbody motion).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Acceleration = 5,
		Impulse = 1,
		VelocityChange = 2
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public struct Ray
	{
		private Vector3 _direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			_direction = direction.normalized;
		}

		public Vector3 origin { get; set; }

		public Vector3 direction
		{
			get => _direction;
			set => _direction = value.normalized;
		}

		public Vector3 GetPoint(float distance) => origin + _direction * distance;
		public override string ToString() => "Origin: " + origin + ", Dir: " + _direction;
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
		public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		// The Rigidbody on this object or the nearest parent.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t._parent)
				{
					Rigidbody rb = t._gameObject.GetComponent<Rigidbody>();
					if (rb != null)
						return rb;
				}
				return null;
			}
		}

		public Bounds bounds => WorldBounds();

		public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

		// World axis-aligned bounds; a collider kind without its own shape is a point at its position.
		internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);

		internal Bounds BoxBounds(Vector3 center, Vector3 size)
		{
			Transform t = transform;
			Vector3 e = size * 0.5f;
			var b = new Bounds(t.TransformPoint(center - e), Vector3.zero);
			for (int i = 1; i < 8; i++)
				b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
			return b;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds WorldBounds() => BoxBounds(center, size);
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds WorldBounds()
		{
			Vector3 s = transform.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		// The axis of the capsule: 0 x, 1 y, 2 z.
		public int direction { get; set; } = 1;

		internal override Bounds WorldBounds()
		{
			float d = 2f * radius, h = Math.Max(height, d);
			return BoxBounds(center, new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d));
		}
	}

	public class MeshCollider : Collider
	{
		public bool convex { get; set; }

		// The renderer's bounds when it has some, else a unit box.
		internal override Bounds WorldBounds()
		{
			Renderer r = GetComponent<Renderer>();
			return r != null && r.bounds.size != Vector3.zero ? r.bounds : BoxBounds(Vector3.zero, Vector3.one);
		}
	}

	public class Rigidbody : Component
	{
		private Vector3 _force, _torque;

		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public Vector3 centerOfMass { get; set; }
		public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
		public RigidbodyConstraints constraints { get; set; }
		public bool sleeping { get; private set; }

		public Vector3 position
		{
			get => transform.position;
			set => transform.position = value;
		}

		public Quaternion rotation
		{
			get => transform.rotation;
			set => transform.rotation = value;
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			sleeping = false;
			switch (mode)
			{
				case ForceMode.Force:
					_force += force;
					break;
				case ForceMode.Acceleration:
					_force += force * mass;
					break;
				case ForceMode.Impulse:
					velocity += force / mass;
					break;
				default:
					velocity += force;
					break;
			}
		}

		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
		public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeForce(new Vector3(x, y, z), mode);

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			sleeping = false;
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
				_torque += mode == ForceMode.Force ? torque / mass : torque;
			else
				angularVelocity += mode == ForceMode.Impulse ? torque / mass : torque;
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

		public void MovePosition(Vector3 position) => transform.position = position;
		public void MoveRotation(Quaternion rot) => transform.rotation = rot;
		public void Sleep() => sleeping = true;
		public void WakeUp() => sleeping = false;
		public bool IsSleeping() => sleeping;

		// One physics step: forces become velocity, velocity moves the transform (no gravity: nothing holds bodies up).
		internal void Step(float dt)
		{
			if (isKinematic || sleeping)
			{
				_force = _torque = Vector3.zero;
				return;
			}
			velocity = (velocity + _force / mass * dt) * (1f / (1f + drag * dt));
			angularVelocity = (angularVelocity + _torque * dt) * (1f / (1f + angularDrag * dt));
			_force = _torque = Vector3.zero;
			Vector3 v = velocity;
			if ((constraints & RigidbodyConstraints.FreezePosition) != 0)
				velocity = v = new Vector3((constraints & RigidbodyConstraints.FreezePositionX) != 0 ? 0f : v.x, (constraints & RigidbodyConstraints.FreezePositionY) != 0 ? 0f : v.y, (constraints & RigidbodyConstraints.FreezePositionZ) != 0 ? 0f : v.z);
			Transform t = transform;
			t.position += v * dt;
			Vector3 w = angularVelocity;
			if ((constraints & RigidbodyConstraints.FreezeRotation) == 0 && w.sqrMagnitude > 0f)
				t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * t.rotation;
		}
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		internal static readonly List<Collider> Colliders = new List<Collider>();
		internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
		private static Dictionary<(Collider, Collider), bool> _touching = new Dictionary<(Collider, Collider), bool>();
		private static readonly HashSet<(Collider, Collider)> _ignored = new HashSet<(Collider, Collider)>();

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers { get; set; } = true;

		private static (Collider, Collider) Pair(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

		private static bool Live(Collider c) => !c._destroyed && c.enabled && !c._gameObject._asset && c._gameObject.activeInHierarchy;

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore)
				_ignored.Add(Pair(collider1, collider2));
			else
				_ignored.Remove(Pair(collider1, collider2));
		}

		// Moves the bodies, then sends OnTriggerEnter/Stay/Exit for overlapping bounds where one side is a trigger
		// and one side moves (has a Rigidbody or is a CharacterController), as Unity requires.
		internal static void Simulate(float dt)
		{
			foreach (Rigidbody rb in Bodies.ToArray())
				if (!rb._destroyed && !rb._gameObject._asset && rb._gameObject.activeInHierarchy)
					rb.Step(dt);
			Collider[] all = Colliders.Where(Live).ToArray();
			Bounds[] bounds = all.Select(c => c.WorldBounds()).ToArray();
			Rigidbody[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
			var now = new Dictionary<(Collider, Collider), bool>();
			for (int i = 0; i < all.Length; i++)
			{
				if (bodies[i] == null && !(all[i] is CharacterController))
					continue;
				for (int j = 0; j < all.Length; j++)
				{
					if (i == j || !(all[i].isTrigger || all[j].isTrigger) || bodies[i] == bodies[j] && bodies[i] != null || all[i]._gameObject == all[j]._gameObject)
						continue;
					(Collider, Collider) key = Pair(all[i], all[j]);
					if (!now.ContainsKey(key) && !_ignored.Contains(key) && bounds[i].Intersects(bounds[j]))
						now[key] = true;
				}
			}
			Dictionary<(Collider, Collider), bool> before = _touching;
			_touching = now;
			foreach ((Collider, Collider) key in now.Keys)
				Notify(key, before.ContainsKey(key) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach ((Collider, Collider) key in before.Keys)
				if (!now.ContainsKey(key) && Live(key.Item1) && Live(key.Item2))
					Notify(key, "OnTriggerExit");
		}

		private static void Notify((Collider a, Collider b) pair, string message)
		{
			Deliver(pair.a, pair.b, message);
			Deliver(pair.b, pair.a, message);
		}

		// To the collider's object and to its Rigidbody's object when that is another one.
		private static void Deliver(Collider self, Collider other, string message)
		{
			if (!Live(self) || !Live(other))
				return;
			Rigidbody rb = self.attachedRigidbody;
			foreach (GameObject go in rb != null && rb._gameObject != self._gameObject ? new[] { self._gameObject, rb._gameObject } : new[] { self._gameObject })
				foreach (Component c in go._components.ToArray())
					if (c is MonoBehaviour mb && !mb._destroyed)
						EngineHost.CallMessage(mb, message, other);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> Cast(new Ray(origin, direction), 0f, maxDistance, layerMask, queryTriggerInteraction).Any();

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction).Any();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction).OrderBy(h => h.distance).FirstOrDefault();
			return hitInfo.collider != null;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);

		// A sphere cast is a ray cast against bounds grown by the radius.
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = Cast(new Ray(origin, direction), radius, maxDistance, layerMask, queryTriggerInteraction).OrderBy(h => h.distance).FirstOrDefault();
			return hitInfo.collider != null;
		}

		// Slab test of the ray against each live collider's bounds; a ray starting inside a collider does not hit it.
		private static IEnumerable<RaycastHit> Cast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
		{
			Vector3 o = ray.origin, d = ray.direction;
			if (d == Vector3.zero)
				yield break;
			bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
			foreach (Collider c in Colliders.ToArray())
			{
				if (!Live(c) || (layerMask & (1 << c._gameObject.layer)) == 0 || c.isTrigger && !triggers)
					continue;
				Bounds b = c.WorldBounds();
				b.extents += Vector3.one * radius;
				Vector3 lo = b.min, hi = b.max;
				float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
				int axis = -1;
				bool miss = false;
				for (int k = 0; k < 3 && !miss; k++)
				{
					if (Math.Abs(d[k]) < 1e-8f)
					{
						miss = o[k] < lo[k] || o[k] > hi[k];
						continue;
					}
					float t1 = (lo[k] - o[k]) / d[k], t2 = (hi[k] - o[k]) / d[k];
					if (t1 > t2)
						(t1, t2) = (t2, t1);
					if (t1 > enter)
					{
						enter = t1;
						axis = k;
					}
					exit = Math.Min(exit, t2);
					miss = enter > exit;
				}
				if (miss || axis < 0 || enter < 0f || enter > maxDistance)
					continue;
				var normal = Vector3.zero;
				normal[axis] = d[axis] > 0f ? -1f : 1f;
				yield return new RaycastHit { point = o + d * enter, normal = normal, distance = enter, collider = c };
			}
		}

		internal static void Clear()
		{
			Colliders.Clear();
			Bodies.Clear();
			_touching.Clear();
			_ignored.Clear();
			gravity = new Vector3(0f, -9.81f, 0f);
			queriesHitTriggers = true;
		}
	}
}
