// Stand-in for the Unity engine: plain physics (collider bounds, triggers, raycasts against bounds or a box collider's own box, rigidbody motion).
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
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		// The Rigidbody on this object or the nearest parent.
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);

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
		// The renderer's bounds when it has some, else a unit box.
		internal override Bounds WorldBounds()
		{
			Renderer r = GetComponent<Renderer>();
			return r != null && r.bounds.size != Vector3.zero ? r.bounds : BoxBounds(Vector3.zero, Vector3.one);
		}
	}

	public class Rigidbody : Component
	{
		private Vector3 _force;

		public float mass { get; set; } = 1f;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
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

		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);

		// One physics step: forces become velocity, velocity moves the transform (no gravity: nothing holds bodies up).
		internal void Step(float dt)
		{
			if (isKinematic)
			{
				_force = Vector3.zero;
				return;
			}
			velocity += _force / mass * dt;
			_force = Vector3.zero;
			Transform t = transform;
			t.position += velocity * dt;
			Vector3 w = angularVelocity;
			if (w.sqrMagnitude > 0f)
				t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * t.rotation;
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		internal static readonly List<Collider> Colliders = new List<Collider>();
		internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
		private static Dictionary<(Collider, Collider), bool> _touching = new Dictionary<(Collider, Collider), bool>();
		private static readonly HashSet<(Collider, Collider)> _ignored = new HashSet<(Collider, Collider)>();

		private static (Collider, Collider) Pair(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

		private static bool Live(Collider c) => !c._destroyed && c.enabled && EngineHost.Running(c._gameObject);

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
			// Bodies move straight on by their velocity and pass through any collider here. Unity
			// stops them at solid colliders and sends OnCollisionEnter, OnCollisionStay and
			// OnCollisionExit, none of which this stub ever sends.
			foreach (Rigidbody rb in Bodies.ToArray())
				if (!rb._destroyed && EngineHost.Running(rb._gameObject))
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
				go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> Cast(new Ray(origin, direction), 0f, maxDistance, layerMask, queryTriggerInteraction).Any();

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction).OrderBy(h => h.distance).FirstOrDefault();
			return hitInfo.collider != null;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
			=> Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();

		// A sphere cast is a ray cast against bounds grown by the radius.
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = Cast(new Ray(origin, direction), radius, maxDistance, layerMask, queryTriggerInteraction).OrderBy(h => h.distance).FirstOrDefault();
			return hitInfo.collider != null;
		}

		// Slab test of the ray against each live collider's bounds (a box collider's own turned box); a ray starting
		// inside a collider does not hit it.
		private static IEnumerable<RaycastHit> Cast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
		{
			Vector3 o = ray.origin, d = ray.direction;
			if (d == Vector3.zero)
				yield break;
			bool triggers = q != QueryTriggerInteraction.Ignore;
			foreach (Collider c in Colliders.ToArray())
			{
				if (!Live(c) || (layerMask & (1 << c._gameObject.layer)) == 0 || c.isTrigger && !triggers)
					continue;
				Transform t = c is BoxCollider ? c.transform : null;
				Vector3 lo, hi, so = o, sd = d;
				if (t != null)
				{
					// In the box's space the ray keeps its parameter, so the distance stays a world distance.
					var box = (BoxCollider)c;
					so = t.InverseTransformPoint(o);
					sd = t.InverseTransformPoint(o + d) - so;
					Vector3 s = t.lossyScale, e = box.size * 0.5f;
					e += new Vector3(radius / Math.Max(Math.Abs(s.x), 1e-6f), radius / Math.Max(Math.Abs(s.y), 1e-6f), radius / Math.Max(Math.Abs(s.z), 1e-6f));
					(lo, hi) = (box.center - e, box.center + e);
				}
				else
				{
					Bounds b = c.WorldBounds();
					b.extents += Vector3.one * radius;
					(lo, hi) = (b.min, b.max);
				}
				float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
				int axis = -1;
				bool miss = false;
				for (int k = 0; k < 3 && !miss; k++)
				{
					if (Math.Abs(sd[k]) < 1e-8f)
					{
						miss = so[k] < lo[k] || so[k] > hi[k];
						continue;
					}
					float t1 = (lo[k] - so[k]) / sd[k], t2 = (hi[k] - so[k]) / sd[k];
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
				// The normal is the face of the slab box that the ray enters. So a sphere, capsule
				// or mesh collider gives an axis-aligned normal here, while Unity gives the normal
				// of the real surface.
				var normal = Vector3.zero;
				normal[axis] = sd[axis] > 0f ? -1f : 1f;
				if (t != null)
					normal = t.TransformDirection(normal).normalized;
				yield return new RaycastHit { point = o + d * enter, normal = normal, distance = enter, collider = c };
			}
		}

		internal static void Clear()
		{
			Colliders.Clear();
			Bodies.Clear();
			_touching.Clear();
			_ignored.Clear();
		}
	}
}
