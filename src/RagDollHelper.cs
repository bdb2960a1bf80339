using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches a character between Mecanim animation and physics ragdoll. Only bodies and transforms
/// tagged "Skeleton" are treated as ragdoll parts.
/// </summary>
public class RagdollHelper : MonoBehaviour {
	private bool initialized;
	private enum RagdollState {
		animated, // Mecanim is fully in control
		ragdolled, //Ragdoll is the one fully in control
		blendToAnim //Mecanim is gaining control over the ragdoll
	}
	private RagdollState state = RagdollState.animated;  // Current state of the Ragdoll
	public float RagdollToMecanimBlendTime = 0.5f;       // How long does the blending take?
	private float mecanimToGetUpTransitionTime = 0.05f;  // How long do we blend when transitioning from ragdolled to animated
	private float ragdollingEndTime = -100;              //Time when we left the ragdolled state (we add a small transition time when transitioning back to animated).
	private Vector3 ragdolledHipPosition;                //When ragdolled, these vars store the positions of some bodyparts so that we can correctly align the mecanim skeleton after such a state
	private Vector3 ragdolledHeadPosition;               //We need the head position to align our character in all three dimensions
	private Vector3 ragdolledFeetPosition;               //Some animations are ground based, so we need to know where the hips are relatively to the feets (i.e. their distance form the ground).
		
	//Some structures used to remember all the initial setup of the transforms to be able to fully control our
	//character, either with mecanim or with the ragdoll
	public class BodyPart {
		public Transform transform;
		public Vector3 storedPosition;
		public Quaternion storedRotation;
	}

	public GameObject SkeletonRoot
	{
		get
		{
			// Reading this before Start runs still finds the root, because Initialize does nothing
			// after its first call.
			if(_skeletonRoot == null)
			{
				Initialize();
			}
			return _skeletonRoot;	
		}
	}

	public Animator Animator
	{
		get { return _anim; }
	}

	public bool Ragdolled
	{
		set
		{
			if(value)
			{
				// Ragdolling only starts from the animated state, so setting true again while
				// ragdolled or blending changes nothing.
				if(state == RagdollState.animated)
				{
					setKinematic(false);
					_anim.enabled = false;
					state = RagdollState.ragdolled;
				}
			}
			else
			{
				// Only a ragdolled character is switched back. The state goes straight to
				// animated, so the blendToAnim branch in LateUpdate is not entered from here.
				if(state == RagdollState.ragdolled)
				{
					setKinematic(true);
					ragdollingEndTime = Time.time;
					_anim.enabled = true;
					state = RagdollState.animated;
				}
			}
		}
		get
		{
			// Blending back to animation still counts as ragdolled.
			return state != RagdollState.animated;
		}
	}

	List<BodyPart> _bodyParts = new List<BodyPart>(); //Stores user set states for each bodypart

	Animator _anim;
	float _impactEndTime;
	Rigidbody _impactTarget;
	Vector3 _impact;
	GameObject _skeletonRoot;
	/// <summary>
	/// Affects only child rigidbodies tagged "Skeleton". Other rigidbodies under this object keep
	/// their kinematic setting.
	/// </summary>
	public void setKinematic(bool newValue)
	{
		Component[] ragdollBodies = GetComponentsInChildren(typeof(Rigidbody));
			
		foreach (Component c in ragdollBodies) {
			if(c.tag == "Skeleton"){
				((Rigidbody)c).isKinematic = newValue;
			}
		}
	}

	void Start()
	{
		Initialize();
	}

	// Use this for initialization
	public void Initialize () {
		// Guards against running twice, since both Start and SkeletonRoot can call this.
		if(initialized)
			return;
		//Read the ragdoll information to follow the transform of each body part
		setKinematic(true);
		Component[] ragdollBodies = GetComponentsInChildren(typeof(Transform));
			
		foreach (Component c in ragdollBodies) {
			if(c.tag == "Skeleton"){
				// The first tagged transform in hierarchy order becomes the skeleton root.
				if(_skeletonRoot == null){
					_skeletonRoot = c.gameObject;
				}
				BodyPart bp = new BodyPart();
				bp.transform = c as Transform;
				_bodyParts.Add(bp);
			}
		}
		UpdateColliders();
		_anim = GetComponent<Animator>();
		initialized = true;
	}

	/// <summary>
	/// The collider on this object stops colliding with every enabled child collider, so the
	/// capsule cannot push against its own limbs.
	/// </summary>
	public void UpdateColliders()
	{
		// no ragdoll colliders: skip
		if(GetComponent<Collider>() == null)
			return;
			
		//Disable Self Collision
		Collider[] ragdollColliders = GetComponentsInChildren<Collider>();
		foreach (Collider c in ragdollColliders) {
			if(c.enabled)
			{
				if(c == GetComponent<Collider>())
					continue;
				Physics.IgnoreCollision(GetComponent<Collider>(), c);
			}
		}
	}
	void Update()
	{
		if(!initialized)
			return;
		// The impulse is applied every frame for 0.25 s after AddForce, not once. A higher frame
		// rate therefore adds more total velocity.
		if(Time.time < _impactEndTime && _impactTarget)
		{
			_impactTarget.AddForce(_impact, ForceMode.VelocityChange);
		}
	}
	/// <summary>
	/// Matches body parts by exact transform name. An unknown name leaves any earlier impact in
	/// place. A matched part with no Rigidbody takes no impact.
	/// </summary>
	public void AddForce(Vector3 force, string bodyPart)
	{
		foreach(BodyPart bp in _bodyParts)
		{
			if(bp.transform.name == bodyPart)
			{
				_impactTarget = bp.transform.GetComponent<Rigidbody>();
				_impact= force;
				_impactEndTime = Time.time + 0.25f;
				break;
			}
		}
	}

	void LateUpdate()
	{
		if(!initialized)
		{
			return;
		}
		// Both get-up triggers are cleared every frame, so a value set elsewhere lasts at most
		// until this LateUpdate.
		_anim.SetBool("GetUpFromBelly", false);
		_anim.SetBool("GetUpFromBack", false);
		
		#region Blend to animators
		if(state == RagdollState.blendToAnim)
		{
			// For the first 0.05 s after ragdolling ends, the root is moved under the ragdolled
			// hips and turned to face along the head-to-feet line.
			if(Time.time <= ragdollingEndTime + mecanimToGetUpTransitionTime)
			{
				Vector3 animatedToRagdolled = ragdolledHipPosition - _anim.GetBoneTransform(HumanBodyBones.Hips).position;
				Vector3 newRootPosition = transform.position + animatedToRagdolled;
				
				//Now cast a ray from the computed position downwards and find the highest hit that does not belong to the character 
				RaycastHit[] hits = Physics.RaycastAll(new Ray(newRootPosition, Vector3.down));
				// The ground height starts at 0, so ground below world zero is ignored and the
				// root is never placed lower than 0.
				newRootPosition.y = 0;
				foreach ( RaycastHit hit in hits )
				{
					if(!hit.transform.IsChildOf(transform))
					{
						newRootPosition.y = Mathf.Max(newRootPosition.y, hit.point.y);
					}
				}
				transform.position = newRootPosition;
				
				// Get body orientation in world space when characeter starts ragdoll
				Vector3 ragdolledDirection = ragdolledHeadPosition - ragdolledFeetPosition;
				ragdolledDirection.y = 0;
				
				//We want to continue the resulting rotation on the Y axis only
				Vector3 meanFeetPosition = 0.5f * (_anim.GetBoneTransform(HumanBodyBones.LeftFoot).position + _anim.GetBoneTransform(HumanBodyBones.RightFoot).position);
				Vector3 animatedDirection = _anim.GetBoneTransform(HumanBodyBones.Head).position - meanFeetPosition;
				animatedDirection.y = 0; //Ignore any character pitch 
				
				Debug.Log("RD: " + ragdolledDirection.normalized + ", AD: " + animatedDirection.normalized);
				
				//Try to match the rotations. Note that we can only rotate around Y axis, as the animated characted must stay upright,
				//hence setting the y components of the vectors to zero. 
				transform.rotation *= Quaternion.FromToRotation(animatedDirection.normalized, ragdolledDirection.normalized);
			}
		
			// Example with the defaults: 0.3 s after ragdolling ended, blendAmount = 1 - (0.3 -
			// 0.05) / 0.5 = 0.5. It reaches 0 at 0.55 s.
			float blendAmount = 1.0f - ((Time.time - ragdollingEndTime - mecanimToGetUpTransitionTime) / RagdollToMecanimBlendTime);
			blendAmount = Mathf.Clamp01(blendAmount);			
			foreach(BodyPart b in _bodyParts)
			{
				if(b.transform != transform) //this is not the root
				{
					// Only the hips are moved in position. Every other bone blends its rotation
					// only.
					if(b.transform == _anim.GetBoneTransform(HumanBodyBones.Hips))//the root of the mecanim bone should be blended separately
					{
						b.transform.position = Vector3.Lerp(b.transform.position, b.storedPosition, blendAmount);
					}
					b.transform.rotation = Quaternion.Slerp(b.transform.rotation, b.storedRotation, blendAmount);
				}
			}	
			if(blendAmount == 0)
			{
				state = RagdollState.animated;
				return;	
			}
		}
		#endregion
	}

}
