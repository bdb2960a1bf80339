// Stand-in for the Unity engine: Animator (the current state and the parameters held; no state machine runs). Root
// motion: the characters' locomotion controller walks the root forward at its "Speed" parameter (units a second);
// turning is left to the scripts.
using System.Collections.Generic;
using System.Linq;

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
		private string _state;
		private float _normalizedTime;
		// Each copy starts with its own parameters.
		[System.NonSerialized]
		private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
		[System.NonSerialized]
		private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

		public float speed { get; set; } = 1f;
		// The root's motion over this frame.
		public Vector3 deltaPosition => transform.forward * (GetFloat("Speed") * speed * Time.deltaTime);
		public Quaternion rootRotation => transform.rotation;

		public void SetBool(string name, bool value) => _bools[name] = value;
		public bool GetBool(string name) => _bools.TryGetValue(name, out bool value) && value;
		public void SetFloat(string name, float value) => _floats[name] = value;
		public float GetFloat(string name) => _floats.TryGetValue(name, out float value) ? value : 0f;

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
		public Transform GetBoneTransform(HumanBodyBones humanBoneId) => transform.SelfAndDescendants().Skip(1).FirstOrDefault(t => t.name == humanBoneId.ToString()) ?? transform;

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
}
