// Stand-in for the Unity engine: Animator (parameters and current state held, no state machine runs) and AnimationCurve.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum HumanBodyBones
	{
		Hips = 0,
		LeftFoot = 5,
		RightFoot = 6,
		Head = 10
	}

	public enum AvatarIKGoal
	{
		LeftFoot,
		RightFoot,
		LeftHand,
		RightHand
	}

	public struct AnimatorStateInfo
	{
		internal string _name;

		public float normalizedTime { get; internal set; }

		public bool IsName(string name) => _name != null && _name == name;
	}

	public struct AnimatorTransitionInfo
	{
		// No transitions run in the stand-in.
		public bool IsName(string name) => false;
	}

	public class Animator : Behaviour
	{
		// Not copied by Instantiate: a copy starts with its own parameters.
		[NonSerialized]
		private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
		private string _state;
		private float _normalizedTime;

		public float speed { get; set; } = 1f;
		public Vector3 deltaPosition => Vector3.zero;
		public Quaternion rootRotation => transform.rotation;

		public void SetBool(string name, bool value) => _parameters[name] = value;
		public bool GetBool(string name) => _parameters.TryGetValue(name, out object v) && v is bool b && b;
		public void SetFloat(string name, float value) => _parameters[name] = value;
		public float GetFloat(string name) => _parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;

		public void Play(string stateName, int layer, float normalizedTime)
		{
			_state = stateName;
			_normalizedTime = normalizedTime;
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(stateName, layer, 0f);

		public void ForceStateNormalizedTime(float normalizedTime) => _normalizedTime = normalizedTime;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { _name = _state, normalizedTime = _normalizedTime };
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => new AnimatorTransitionInfo();

		// The bone is the descendant named after it; without one, the animator's own transform.
		public Transform GetBoneTransform(HumanBodyBones humanBoneId) => FindDeep(transform, humanBoneId.ToString()) ?? transform;

		private static Transform FindDeep(Transform parent, string name)
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				Transform found = child.name == name ? child : FindDeep(child, name);
				if (found != null)
					return found;
			}
			return null;
		}

		// Inverse kinematics has no effect without a skeleton.
		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition)
		{
		}

		public void SetIKPositionWeight(AvatarIKGoal goal, float value)
		{
		}

		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation)
		{
		}

		public void SetIKRotationWeight(AvatarIKGoal goal, float value)
		{
		}
	}

	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f)
		{
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys ?? new Keyframe[0];
		}

		public int length => keys.Length;

		// Cubic Hermite between the keys around time, clamped to the end keys.
		public float Evaluate(float time)
		{
			if (keys.Length == 0)
				return 0f;
			if (time <= keys[0].time)
				return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				Keyframe a = keys[i - 1], b = keys[i];
				if (time > b.time)
					continue;
				float dt = b.time - a.time;
				if (dt <= 0f)
					return b.value;
				float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
				return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
			}
			return keys[keys.Length - 1].value;
		}
	}
}
