/*
 * Drives a NavMeshAgent character that wanders among destination markers, each limited in how many
 * agents may claim it. While a target is farther than the stopping distance, Update turns the
 * agent's desired velocity into a speed and heading angle for Locomotion. Once close, it turns
 * toward the marker's facing and, within 2 degrees, starts NavigateNextDestination after a random
 * delay. OnAnimatorMove writes the animator's root motion back as the agent velocity. Suspend and
 * Resume switch the skeleton, animator and agent off and on together, and Resume stops early while
 * the ragdoll is active.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;

public class NPCAgent : MonoBehaviour
{
  Transform _transf, _currentDestination;
  NPCAgentTarget _target;
  public Transform[] Destinations;
  bool _waiting = false;
  RagdollHelper _ragdoll;
  NavMeshAgent _agent;
  Animator _animator;
  Locomotion _loco;
  bool _initialized = false;
  GameObject _skeletonRoot = null;
  bool _suspended = false;
  public float DestinationDelayMin = 1.0f;
  public float DestinationDelayMax = 5.0f;


  void Awake()
  {
    _transf = transform;
    _animator = GetComponent<Animator>();
    _loco = new Locomotion(_animator);
    _agent = GetComponent<NavMeshAgent>();
    _ragdoll = GetComponent<RagdollHelper>();
    // Only the first direct child tagged "Skeleton" is kept; Suspend and Resume toggle it.
    for (int i = 0; i < _transf.childCount; i++) {
      if (_transf.GetChild(i).tag == "Skeleton") {
        _skeletonRoot = _transf.GetChild(i).gameObject;
        break;
      }
    }

    NPCMovement npc = GetComponent<NPCMovement>();
    SkinnedMeshRenderer r = GetComponentInChildren<SkinnedMeshRenderer>();
    Material[] materials = r.sharedMaterials;
    // Slot 0 gets a random skin and slot 1 random clothes from the sibling NPCMovement; the array
    // is assigned back because the sharedMaterials getter returns a copy.
    materials[0] = npc.Skins[Random.Range(0, npc.Skins.Length)];
    materials[1] = npc.Clothes[Random.Range(0, npc.Clothes.Length)];
    r.sharedMaterials = materials;
  }

  public Animator Animator
  {
    get {
      return _animator;
    }
  }

  void Start()
  {
  }

  public void Initialize()
  {
    _initialized = true;
  }

  void Update()
  {
    if (!_initialized) {
      Initialize();
    }

    if (_suspended) {
      return;
    }

    if (_animator == null) {
      return;
    }

    // Wait sets this flag for one second, and locomotion gets zero speed so the character idles in
    // place.
    if (_waiting) {
      _loco.Do(0, 0);
      return;
    }

    if (IsMoving()) {
      float speed = _agent.desiredVelocity.magnitude;
      // Rotating by the inverse body rotation gives the velocity in local space, and Atan2(x, z)
      // is the heading from forward: a velocity to the right gives (1,0,0), so 90 degrees.
      Vector3 lv = Quaternion.Inverse(_transf.rotation) * _agent.desiredVelocity;
      float angle = Mathf.Atan2(lv.x, lv.z) * 180.0f / 3.14159f;
      _loco.Do(speed, angle);
    } else {
      if (_currentDestination != null) {
        // Clearing the path stops the agent from steering while the body turns at 20 degrees per
        // second, so a 90-degree turn takes about 4.5 seconds.
        _agent.ResetPath();
        _transf.rotation = Quaternion.RotateTowards(_transf.rotation, _currentDestination.rotation, Time.deltaTime * 20);
      if (Quaternion.Angle(_transf.rotation, _currentDestination.rotation) < 2.0f) {
        // Nulling the destination first keeps later frames from starting a second coroutine while
        // the delay runs.
        _currentDestination = null;
        StartCoroutine(NavigateNextDestination());
       }
      }
      _loco.Do(0, 0);
    }
  }

  IEnumerator NavigateNextDestination()
  {
    if (Destinations.Length == 0) {
      yield break;
    }

    yield return new WaitForSeconds(Random.Range(DestinationDelayMin, DestinationDelayMax));
    NPCAgentTarget target = GetNextDestination();
    if (target != null) {
      if (_target != null) {
        _target.RemoveAgent(this);
      }
      _target = target;
      _target.AddAgent(this);
      _currentDestination = _target.transform;
      if (_agent.enabled) {
        _agent.SetDestination(_currentDestination.position);
      }
    } else {
      // No free target was found, so it retries in a new coroutine with a new random delay.
      StartCoroutine(NavigateNextDestination());
    }
  }

  void OnAnimatorMove()
  {
    if (Time.deltaTime <= 0.0001f) {
      return;
    }

    // Frame displacement over frame time gives a velocity: 0.05 units in 0.02 s sets 2.5 units per
    // second.
    _agent.velocity = _animator.deltaPosition / Time.deltaTime;
    transform.rotation = _animator.rootRotation;
  }

  bool IsMoving()
  {
    // Squared distances avoid a square root: with stoppingDistance 0.5, the agent is moving while
    // more than 0.5 units (0.25 squared) from the target.
    return _target != null && (_target.transform.position - _transf.position).sqrMagnitude > _agent.stoppingDistance * _agent.stoppingDistance;
  }

  NPCAgentTarget GetNextDestination()
  {
    if (Destinations.Length == 0) {
      return null;
    }

    int cnt = 0;
    NPCAgentTarget target = GetRandomDestination();
    if (target == null) {
      return null;
    }
    // Draws again until a target reports space, giving up after 100 further draws; cnt reaching
    // 100 returns null.
    for (; !target.IsAvailable() && cnt < 100; target = GetRandomDestination(), cnt++) {
    }

    if (cnt < 100) {
      return target;
    }

    return null;
  }

  NPCAgentTarget GetRandomDestination()
  {
    // A single destination with several children counts as a group, and one child is picked;
    // otherwise an entry of Destinations is picked.
    if (Destinations.Length == 1 && Destinations[0].childCount > 1) {
      return Destinations[0].GetChild(Random.Range(0, Destinations[0].childCount)).GetComponent<NPCAgentTarget>();
    }
    return Destinations[Random.Range(0, Destinations.Length)].GetComponent<NPCAgentTarget>();
  }

  public bool IsWaiting()
  {
    return _waiting;
  }

  public void Wait()
  {
    // Repeat calls while waiting are ignored, so only one DoWait runs.
    if (_waiting) {
      return;
    }

    _waiting = true;
    StartCoroutine(DoWait());
  }

  public void StartNavigation()
  {
    StartCoroutine(NavigateNextDestination());
  }

  IEnumerator DoWait()
  {
    yield return new WaitForSeconds(1);
    _waiting = false;
  }

  public NPCAgentTarget Target
  {
    get {
      return _target;
    }
  }

  public void Suspend()
  {
    _suspended = true;
    _skeletonRoot.SetActive(false);
    _animator.enabled = false;
    if (_agent.enabled) {
      _agent.Stop();
      _agent.enabled = false;
    }
    this.enabled = false;
  }

  public void Resume()
  {
    _skeletonRoot.SetActive(true);

    // While ragdolled, only the skeleton is shown, and _suspended stays true.
    if (_ragdoll.Ragdolled) {
      return;
    }

    _suspended = false;
    _animator.enabled = true;
    _agent.enabled = true;
    this.enabled = true;
    _agent.Resume();
    if (_currentDestination == null) {
      StartCoroutine(NavigateNextDestination());
    } else {
      _agent.SetDestination(_currentDestination.position);
    }
  }
}
