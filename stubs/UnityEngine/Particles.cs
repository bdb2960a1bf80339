// Stand-in for the Unity engine: ParticleSystem as plain state (its modules write through to it); no particles move.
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

	public class ParticleSystem : Component
	{
		private bool _playing = true;
		private bool _emitting = true;
		private float _startSpeed = 5f;
		private float _startSize = 1f;
		private float _startLifetime = 5f;
		private Color _startColor = Color.white;
		private float _gravityModifier;
		private float _rateOverTime = 10f;
		private int _particleCount;
		private Dictionary<GameObject, Vector3[]> _collisions;

		public bool isPlaying => _playing;
		public int particleCount => _particleCount;
		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);

		// The pre-module setters, obsolete in Unity but still called.
		public float startSpeed { get => _startSpeed; set => _startSpeed = value; }
		public float startLifetime { get => _startLifetime; set => _startLifetime = value; }
		public Color startColor { get => _startColor; set => _startColor = value; }
		public float gravityModifier { get => _gravityModifier; set => _gravityModifier = value; }
		public float emissionRate { get => _rateOverTime; set => _rateOverTime = value; }

		public void Play() => Play(true);

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				ps._playing = true;
		}

		public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps._playing = false;
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
					ps._particleCount = 0;
			}
		}

		public void Emit(int count) => _particleCount += count;

		private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

		public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
		{
			collisionEvents.Clear();
			if (_collisions != null && _collisions.TryGetValue(go, out Vector3[] points))
			{
				foreach (Vector3 p in points)
					collisionEvents.Add(new ParticleCollisionEvent { intersection = p });
			}
			return collisionEvents.Count;
		}

		// Stand-in only (for tests and the host): particles of this system hit target at the given points;
		// target gets OnParticleCollision(this system's GameObject) and can read the points with GetCollisionEvents.
		public void SimulateCollision(GameObject target, params Vector3[] intersections)
		{
			_collisions ??= new Dictionary<GameObject, Vector3[]>();
			_collisions[target] = intersections;
			target.SendMessage("OnParticleCollision", gameObject, SendMessageOptions.DontRequireReceiver);
			_collisions.Remove(target);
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
			public float startSize { get => _ps._startSize; set => _ps._startSize = value; }
			public float startSizeMultiplier { get => _ps._startSize; set => _ps._startSize = value; }
			public float startLifetime { get => _ps._startLifetime; set => _ps._startLifetime = value; }
			public float startLifetimeMultiplier { get => _ps._startLifetime; set => _ps._startLifetime = value; }
			public Color startColor { get => _ps._startColor; set => _ps._startColor = value; }
			public float gravityModifier { get => _ps._gravityModifier; set => _ps._gravityModifier = value; }
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem _ps;

			internal EmissionModule(ParticleSystem ps)
			{
				_ps = ps;
			}

			public bool enabled { get => _ps._emitting; set => _ps._emitting = value; }
			public float rateOverTime { get => _ps._rateOverTime; set => _ps._rateOverTime = value; }
			public float rateOverTimeMultiplier { get => _ps._rateOverTime; set => _ps._rateOverTime = value; }
		}
	}
}
