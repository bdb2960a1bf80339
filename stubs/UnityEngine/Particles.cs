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
		private bool _emitting = true;
		private float _startSpeed = 5f;
		private float _startSize = 1f;
		private float _startLifetime = 5f;
		private Color _startColor = Color.white;
		private float _gravityModifier;
		private float _rateOverTime = 10f;

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);

		// The pre-module setters, obsolete in Unity but still called.
		public float startSpeed { get => _startSpeed; set => _startSpeed = value; }
		public float startLifetime { get => _startLifetime; set => _startLifetime = value; }
		public Color startColor { get => _startColor; set => _startColor = value; }
		public float gravityModifier { get => _gravityModifier; set => _gravityModifier = value; }
		public float emissionRate { get => _rateOverTime; set => _rateOverTime = value; }

		// No particles exist, so stopping and emitting change nothing and nothing collides.
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
		}

		public void Emit(int count)
		{
		}

		public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
		{
			collisionEvents.Clear();
			return 0;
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
	}
}
