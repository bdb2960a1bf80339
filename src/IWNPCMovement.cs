using UnityEngine;

/// <summary>
/// A pedestrian of the open world. Cells take these from the manager's pool, suspend them while
/// the player is busy and let the renderer's visibility switch the animation off.
/// </summary>
public class IWNPCMovement : NPCMovement
{
	private const float HitSpeed = 2f;

	private NPCMovementTarget _prevTarget;
	private bool _suspended;
	private bool _visible = true;

	/// <summary>
	/// The walk point the pedestrian left last; IWNPCTarget avoids sending it straight back.
	/// </summary>
	public NPCMovementTarget PrevTarget { get { return _prevTarget; } set { _prevTarget = value; } }

	public void Suspend()
	{
		_suspended = true;
		CharacterController cc = GetComponent<CharacterController>();
		if (cc)
			cc.enabled = false;
		UpdateAnimator();
		enabled = false;
	}

	public void Resume()
	{
		_suspended = false;
		CharacterController cc = GetComponent<CharacterController>();
		// A ragdolled pedestrian stays where it fell.
		if (cc && !_dead)
			cc.enabled = true;
		UpdateAnimator();
		enabled = true;
	}

	/// <summary>
	/// Off screen the animation stops; the walker then moves on by the base class's snap onto its
	/// target.
	/// </summary>
	public void SetVisible(bool visible)
	{
		_visible = visible;
		UpdateAnimator();
	}

	/// <summary>
	/// A vehicle driving into the pedestrian (a body faster than a walk on one of its triggers) knocks
	/// it down: it goes limp until the manager takes it again.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		Rigidbody body = other.attachedRigidbody;
		if (_dead || body == null || body.velocity.sqrMagnitude < HitSpeed * HitSpeed)
			return;
		SetDead(true);
	}

	private void UpdateAnimator()
	{
		if (Animator)
			Animator.enabled = _visible && !_suspended && !_dead;
	}
}
