// Stand-in for the Unity engine: ParticleSystem as plain state (its modules write through to it); no particles move,
// but a playing system with its collision module on sends its emitted particles along its forward axis, as far as
// they fly in their lifetime, and the collider they reach gets OnParticleCollision with their collision events.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear,
		StopEmitting
	}

	public struct ParticleCollisionEvent
	{
		public Vector3 intersection { get; internal set; }
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class ParticleSystem : Component
	{
		internal static readonly List<ParticleSystem> Systems = new List<ParticleSystem>();

		private bool _playing = true;
		private bool _collides;
		// The share of a particle emitted but not yet sent, and this frame's collision events by the object hit.
		[System.NonSerialized]
		private float _pending;
		[System.NonSerialized]
		private readonly Dictionary<GameObject, List<ParticleCollisionEvent>> _events = new Dictionary<GameObject, List<ParticleCollisionEvent>>();
		private bool _emitting = true;
		private float _startSpeed = 5f;
		private float _startSize = 1f;
		private float _startLifetime = 5f;
		private Color _startColor = Color.white;
		private float _gravityModifier;
		private float _rateOverTime = 10f;

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public CollisionModule collision => new CollisionModule(this);

		// The pre-module setters, obsolete in Unity but still called.
		public float startSpeed { get => _startSpeed; set => _startSpeed = value; }
		public float startLifetime { get => _startLifetime; set => _startLifetime = value; }
		public Color startColor { get => _startColor; set => _startColor = value; }
		public float gravityModifier { get => _gravityModifier; set => _gravityModifier = value; }
		public float emissionRate { get => _rateOverTime; set => _rateOverTime = value; }

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			_playing = false;
		}

		// No particles exist, so emitting a burst changes nothing.
		public void Emit(int count)
		{
		}

		public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
		{
			collisionEvents.Clear();
			if (_events.TryGetValue(go, out List<ParticleCollisionEvent> events))
				collisionEvents.AddRange(events);
			return collisionEvents.Count;
		}

		// One frame: the particles emitted in dt fly along the forward axis and hit the first solid collider in reach.
		internal static void Simulate(float dt)
		{
			foreach (ParticleSystem ps in Systems.ToArray())
			{
				ps._events.Clear();
				if (ps._destroyed || !ps._playing || !ps._collides || !ps._emitting || !EngineHost.Running(ps._gameObject))
					continue;
				ps._pending += ps._rateOverTime * dt;
				int count = (int)ps._pending;
				ps._pending -= count;
				Transform t = ps.transform;
				if (count == 0 || !Physics.Raycast(t.position, t.forward, out RaycastHit hit, ps._startSpeed * ps._startLifetime, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
					continue;
				GameObject target = hit.collider.gameObject;
				var events = new List<ParticleCollisionEvent>();
				for (int i = 0; i < count; i++)
					events.Add(new ParticleCollisionEvent { intersection = hit.point });
				ps._events[target] = events;
				target.SendMessage("OnParticleCollision", ps.gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}

		public struct MainModule
		{
			private readonly ParticleSystem _ps;

			internal MainModule(ParticleSystem ps)
			{
				_ps = ps;
			}

			public float startSpeed { get => _ps._startSpeed; set => _ps._startSpeed = value; }
			public float startSpeedMultiplier { get => _ps._startSpeed; set => _ps._startSpeed = value; }
			public float startSizeMultiplier { get => _ps._startSize; set => _ps._startSize = value; }
			public float startLifetimeMultiplier { get => _ps._startLifetime; set => _ps._startLifetime = value; }
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem _ps;

			internal EmissionModule(ParticleSystem ps)
			{
				_ps = ps;
			}

			public bool enabled { get => _ps._emitting; set => _ps._emitting = value; }
			public float rateOverTimeMultiplier { get => _ps._rateOverTime; set => _ps._rateOverTime = value; }
		}

		// Off unless the host turns it on, as in Unity.
		public struct CollisionModule
		{
			private readonly ParticleSystem _ps;

			internal CollisionModule(ParticleSystem ps)
			{
				_ps = ps;
			}

			public bool enabled { get => _ps._collides; set => _ps._collides = value; }
		}
	}
}
