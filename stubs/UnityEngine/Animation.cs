// Stand-in for the Unity engine: Animator (the current state held; no state machine runs, so parameters are not kept).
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

		public float speed { get; set; } = 1f;
		public Vector3 deltaPosition => Vector3.zero;
		public Quaternion rootRotation => transform.rotation;

		public void SetBool(string name, bool value)
		{
		}

		public void SetFloat(string name, float value)
		{
		}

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
