/*
 * Moves a CharacterController NPC along chains of NPCMovementTarget markers using animator root
 * motion. SetTarget waits a random 0 to 1.25 s, then DoSetTarget checks every 0.1 s until no
 * waving state or transition is active before calling Begin. Update steers toward the target.
 * Within MinDistance it either moves on to a random next target, or it aligns with the final one,
 * calls Finish and fires the stored callback. With no target, it may wave when the main camera is
 * near. SetDead switches between animated and ragdoll modes.
 */
using UnityEngine;

public class NPCMovement : MonoBehaviour
{
  public float Speed = 2.0f;
  public bool Wave = false;
  public float IdleWaveDistance = 30.0f;
  public NPCMovementTarget Target;
  public Material[] Skins;
  public Material[] Clothes;
  public Collider HitTrigger;
  public float TurnSpeed = 180;
  protected CharacterController _controller;
  protected Animator _animator;
  protected NPCMovementTarget _target, _lasttarget;
  protected Locomotion _loco;
  vp_Timer _startTimer = null;
  vp_Timer _lockTimer = null;
  Transform _rightHandIK = null;
  Transform _leftHandIK = null;
  protected Transform _transf;
  bool _waving = false;
  vp_Timer _waveTimer = null;
  /// <summary>
  /// Stored by the three-argument SetTarget and invoked on reaching a final target; the plain
  /// SetTarget leaves them in place.
  /// </summary>
  SSTools.CallbackArg _finishCallback = null;
  object _finishArg = null;
  /// <summary>
  /// Set once a start had to wait for a wave; DoSetTarget then adds one more 0.1 s delay before
  /// _SetTarget.
  /// </summary>
  bool _setTargetWaited = false;
  protected bool _dead = false;

  public virtual void SetDead(bool dead)
  {
    _dead = dead;
    // Dead: the skeleton moves to layer 14, the colliders and hit trigger are disabled, the
    // ragdoll replaces the animator, and timers and target are dropped so Update and
    // OnAnimatorMove stop moving the body.
    if (_dead) {
      NGUITools.SetLayer(RH.SkeletonRoot, 14);
      if (GetComponent<Collider>()) {
        GetComponent<Collider>().enabled = false;
      }
      HitTrigger.enabled = false;
      RH.Ragdolled = true;
      RH.SkeletonRoot.SetActive(true);
      Animator.enabled = false; 
      if (_lockTimer) {
        _lockTimer.Cancel();
        _lockTimer = null;
      }
      if (_startTimer) {
        _startTimer.Cancel();
        _startTimer = null;
      }
      _target = null;
    } else {
      // Reviving restores layer 10 only if the ragdoll was active, and the hit trigger is
      // recentred on the NPC.
      RagdollHelper rh = RH;
      if (rh) {
        if (rh.Ragdolled) {
          rh.Ragdolled = false;
          NGUITools.SetLayer(rh.SkeletonRoot, 10);
        }
        GetComponent<Collider>().enabled = true;
      }
      HitTrigger.enabled = true;
      HitTrigger.transform.localPosition = Vector3.zero;
      Animator.enabled = true;
    }
  }

  protected RagdollHelper _rh = null;
  public RagdollHelper RH
  {
    get {
      if (_rh == null) {
        _rh = GetComponent<RagdollHelper>();
      }
      return _rh;
    }
  }

  public Transform LeftHandIK
  {
    get {
      return _leftHandIK;
    }
    set {
      _leftHandIK = value;
    }
  }

  public Transform RightHandIK
  {
    get {
      return _rightHandIK;
    }
    set {
      _rightHandIK = value;
    }
  }

  public void SetAnimatorVariable(string name, bool value)
  {
    _animator.SetBool(name, value);
  }

  public Animator Animator
  {
    get {
      if (_animator == null) {
        _animator = GetComponent<Animator>();
      }
      return _animator;
    }
  }

  public Transform Transf
  {
    get {
      return _transf;
    }
  }

  void Awake()
  {
    _transf = transform;
  }

  public void SetTarget(NPCMovementTarget target, SSTools.CallbackArg finishCallback, object arg)
  {
    _finishCallback = finishCallback;
    _finishArg = arg;
    SetTarget(target);
  }

  public void SetTarget(NPCMovementTarget target)
  {
    _setTargetWaited = false;
    // Cancelling the pending start means only the latest SetTarget call takes effect.
    if (_startTimer) {
      _startTimer.Cancel();
      _startTimer = null;
    }

    if (target != null) {
      _startTimer = vp_Timer.In(Random.Range(0, 1.25f), DoSetTarget, target);
    } else {
      // Passing null clears the target at once, with no delay.
      _target = target;
    }
  }

  protected void DoSetTarget(object arg)
  {
    NPCMovementTarget target = arg as NPCMovementTarget;

    AnimatorStateInfo inf = _animator.GetCurrentAnimatorStateInfo(0);
    AnimatorTransitionInfo tinf = _animator.GetAnimatorTransitionInfo(0);
    AnimatorStateInfo nextStateInfo = _animator.GetNextAnimatorStateInfo(0);
    // Starts only when layer 0 is not in or entering Waving and not in either waving transition;
    // otherwise it checks again in 0.1 s.
    if (!inf.IsName("Waving") && !nextStateInfo.IsName("Waving") && !tinf.IsName("FromWavingToIdle") && !tinf.IsName("FromIdleToWaving")) {
      if (_setTargetWaited) {
        _startTimer = vp_Timer.In(0.1f, _SetTarget, target);
      } else {
        _SetTarget(target);
      }
    } else {
      _setTargetWaited = true;
      _startTimer = vp_Timer.In(0.1f, DoSetTarget, target);
    }
  }

  protected void _SetTarget(object args)
  {
    _target = args as NPCMovementTarget;
    // _lasttarget keeps the marker after _target is cleared on arrival.
    _target.Begin(this);
    _lasttarget = _target;
  }

  public NPCMovementTarget LastTarget
  {
    get {
      return _lasttarget;
    }
    set {
      _lasttarget = value;
    }
  }

  void Start()
  {
    Initialize();
  }

  void OnDestroy()
  {
    if (_startTimer) {
      _startTimer.Cancel();
      _startTimer = null;
    }
  }

  protected virtual void Update()
  {
    if (_target != null) {
      Vector3 d = _target.transform.position - _transf.position;
      // Squared comparison: MinDistance 0.5 means within 0.5 units, that is 0.25 squared.
      if (d.sqrMagnitude < _target.MinDistance * _target.MinDistance) {
        if (_target.ChangeParent && _transf.parent != _target.Parent) {
          _transf.parent = _target.Parent;
        }
        // A non-null next target takes over straight away, without stopping.
        NPCMovementTarget target = _target.GetNextTarget(this);
        if (target != null) {
          _target.Finish(this);
          _target = target;
          _target.Begin(this);
          _lasttarget = _target;
        } else {
          _loco.Do(0, 0);
          if (_target.SnapFinalTarget) {
            // Snapping slides the NPC onto the marker at 2 units per second; inPlace needs a
            // squared distance under 0.1, about 0.32 units.
            _transf.position = Vector3.MoveTowards(_transf.position, _target.transform.position, Time.deltaTime * 2);
          }
          bool inPlace = (!_target.SnapFinalTarget || (_transf.position - _target.transform.position).sqrMagnitude < 0.1f);
          _transf.rotation = Quaternion.RotateTowards(_transf.rotation, _target.transform.rotation, Time.deltaTime * TurnSpeed);
          // Finishes only when facing is within 2 degrees and the position is in place; at
          // TurnSpeed 180 a 90-degree turn takes half a second.
          if (Quaternion.Angle(_transf.rotation, _target.transform.rotation) < 2.0f && inPlace) {
            _target.Finish(this);
            _target = null;
            if (_finishCallback != null) {
              _finishCallback(_finishArg);
            }
          }
        }
      } else {
        // Local direction to the target: a target directly behind gives Atan2(0, -1), so 180
        // degrees.
        Vector3 lv = Quaternion.Inverse(_transf.rotation) * d;
        float angle = Mathf.Atan2(lv.x, lv.z) * 180.0f / 3.14159f;

        // More precise targeting when arriving at the location
        if (Mathf.Abs(angle) > 5) {
          // Turns at most TurnSpeed times deltaTime per frame, or exactly the remaining angle if
          // that is smaller: at 60 fps with TurnSpeed 180 the step is 3 degrees.
          float rt = Time.deltaTime * TurnSpeed;
          if (Mathf.Abs(angle) < rt) {
            rt = angle;
          } else {
            if (angle < 0) {
              rt = -rt;
            }
          }
          _transf.Rotate(Vector3.up, rt);
        }

        _loco.Do(Speed, angle);
        // Fixing some bug that leads to model jumping around when straigthing up.
        if (_controller.velocity.magnitude < 0.2f) {
          // After 0.25 s below 0.2 units per second, the NPC is placed on the target; faster
          // movement cancels the pending timer.
          if (!_lockTimer) {
            _lockTimer = vp_Timer.In(0.25f, delegate {
              if (_target != null) {
                _transf.position = _target.transform.position;
              }
              _lockTimer = null;
            });
          }
        } else {
          if (_lockTimer) {
            _lockTimer.Cancel();
            _lockTimer = null;
          }
        }
      }
    } else {
      if (_loco != null) {
        _loco.Do(0, 0);
      }
      // One wave timer at a time, so StopWave can cancel it.
      if (Wave && !_waving && !_waveTimer && Camera.main) {
        // IdleWaveDistance 30 means within 900 squared units; the wave starts after 0.5 to 2 s
        // only if no target was set meanwhile, and holds the Wave bool for 0.25 s.
        if ((Camera.main.transform.position - _transf.position).sqrMagnitude <= IdleWaveDistance * IdleWaveDistance) {
          _waveTimer = vp_Timer.In(Random.Range(0.5f, 2.0f), delegate() {
            if (_target == null) {
              _waving = true;
              _animator.SetBool("Wave", true);
              vp_Timer.In(0.25f, delegate() {
                _waving = false;
                _animator.SetBool("Wave", false);
              });
            }
          });
        }
      }
    }
  }

  public void StopWave()
  {
    if (_waveTimer) {
      _waveTimer.Cancel();
      _waveTimer = null;
    }
    _waving = false;
    // Clearing Wave stops Update from scheduling more waves, and the cross-fade returns layer 0 to
    // Idle over 0.1 s.
    Wave = false;
    _animator.SetBool("Wave", false);
    _animator.CrossFade("Idle", 0.1f, 0);
  }

  public void Initialize()
  {
    if (_controller == null) {
      _controller = GetComponent<CharacterController>();
    }

    if (_loco == null) {
      _loco = new Locomotion(Animator);
    }

    // Start calls this; each further call with Target set calls Begin again.
    if (Target) {
      _target = Target;
      _target.Begin(this);
      _lasttarget = _target;
    }

    SkinnedMeshRenderer r = GetComponentInChildren<SkinnedMeshRenderer>();
    Material[] materials = r.sharedMaterials;
    // In low-memory mode the renderer keeps its existing materials.
    if (!Globals.IsLowMemory()) {
      materials[0] = Skins[Random.Range(0, Skins.Length)];
      materials[1] = Clothes[Random.Range(0, Clothes.Length)];
      r.sharedMaterials = materials;
    }

    _animator.speed = 1;
    // A random start time between 0 and 2 keeps NPCs spawned together from playing in step.
    _animator.ForceStateNormalizedTime(Random.Range(0.0f, 2.0f));
  }

  protected virtual void OnAnimatorMove()
  {
    if (!CanAnimatorMove()) {
      return;
    }

    if (Time.deltaTime == 0) {
      return;
    }

    // SimpleMove takes units per second and adds gravity, hence the division by frame time.
    _controller.SimpleMove(_animator.deltaPosition / Time.deltaTime);
    _transf.rotation = _animator.rootRotation;
  }

  public virtual bool CanAnimatorMove()
  {
    // Root motion applies only while a target exists, so an idle NPC stays put.
    return _controller != null && _controller.enabled && _target != null;
  }

  void OnAnimatorIK(int layerIndex)
  {
    // Each assigned hand transform pins that hand fully (weight 1) in both position and rotation.
    if (_rightHandIK != null) {
      _animator.SetIKPosition(AvatarIKGoal.RightHand, _rightHandIK.position);
      _animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1);
      _animator.SetIKRotation(AvatarIKGoal.RightHand, _rightHandIK.rotation);
      _animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 1);
    }
    if (_leftHandIK != null) {
      _animator.SetIKPosition(AvatarIKGoal.LeftHand, _leftHandIK.position);
      _animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1);
      _animator.SetIKRotation(AvatarIKGoal.LeftHand, _leftHandIK.rotation);
      _animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1);
    }
  }
}
