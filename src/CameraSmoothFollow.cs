/*
 * Keeps a camera behind a moving target in LateUpdate. It takes its heading from the target's
 * smoothed horizontal velocity, then damps the rotation and height toward that heading. A touch
 * drag in the middle of the screen can orbit the camera around the target. A raycast from the
 * target toward the ideal camera spot pulls the camera in when a collider blocks the view. The
 * raycast sets _wantedDistance and _wantedHeight, so obstruction goals take effect on the
 * following frame. Reset snaps the camera by running LateUpdate once with huge damping, so it
 * relies on Start having already cached _transf.
 */
using UnityEngine;

public class CameraSmoothFollow : MonoBehaviour
{
	/// <summary>
	/// _wantedRotationAngle is the heading yaw from target motion, _mouseX is the yaw the orbit
	/// drag steers toward, and _orbitTime is the Time.time of the latest orbit touch activity.
	/// </summary>
	float _wantedRotationAngle, _mouseX, _mouseY, _orbitTime;
	Transform _transf;
	/// <summary>
	/// Holds the target position from the previous frame, used to estimate velocity.
	/// </summary>
	Vector3 _lastPos = Vector3.zero;
	/// <summary>
	/// The direction of this smoothed horizontal velocity gives the heading.
	/// </summary>
	Vector3 _currentVelocity = Vector3.zero;
	/// <summary>
	/// _orbited latches true when an orbit starts and is cleared only by the LockWhenOrbited
	/// setter.
	/// </summary>
	bool _orbitActive, _lockWhenOrbited, _orbited;
	/// <summary>
	/// _dist is the eased distance actually used, and the other two are goals set by the
	/// obstruction raycast.
	/// </summary>
	float _dist, _wantedDistance, _wantedHeight;

	public Transform Target;
	public float Distance = 10.0f;
	public float Height = 5.0f;
	public LayerMask CollisionLayers;
	public float TargetHeightRatio = 0.5f;
	public float HeightDamping = 2.0f;
	public float RotationDamping = 3.0f;
	public bool FollowVelocity = true;
	public float VelocityDamping = 5.0f;
	public bool Orbit = true;
	public bool AutoRotateBack = true;
	public float FOV = 45;	

	int _orbitFingerId = -1;
	Vector2 _lastTouchPos;
	/// <summary>
	/// Pixels of horizontal drag that map to 180 degrees of yaw; Start overwrites it.
	/// </summary>
	float _sensitivity = 768;

	/// <summary>
	/// This is write-only, and setting it also clears _orbited, so a lock holds only for orbits
	/// started afterwards.
	/// </summary>
	public bool LockWhenOrbited
	{
		set
		{
			_orbited = false;
			_lockWhenOrbited = value;
		}
	}

    void Start()
    {
		_transf = transform;
		// Gives the width of the middle three-fifths band, using integer math: a 1280-wide screen
		// gives 1024 - 256 = 768, so dragging across the whole band turns 180 degrees.
		_sensitivity = Screen.width / 5 * 4 - Screen.width / 5;
	}

    public void Reset()
    {
        if( !Target ) return;

        _lastPos = Target.position;
        _wantedRotationAngle = Target.eulerAngles.y;
        // Seeds the velocity along the target's forward axis so the first heading matches the
        // target's facing.
        _currentVelocity = Target.forward * 2;
        _dist = Distance;
        _wantedHeight = Target.position.y + Height;
        _wantedDistance = Distance;

        // Skip damping
        float heightDamping = HeightDamping;
        float rotationDamping = RotationDamping;
        float velocityDamping = VelocityDamping;
        HeightDamping = 1000;
        RotationDamping = 1000;
        VelocityDamping = 1000;
        LateUpdate();
        // Restores the saved values so later frames damp normally.
        HeightDamping = heightDamping;
        RotationDamping = rotationDamping;
        VelocityDamping = velocityDamping;
    }

    void LateUpdate()
    {
        if( !Target ) return;
        if( Time.deltaTime == 0.0f ) return; // Avoid jitter when game is paused

        // Division is safe because deltaTime is nonzero past the early return.
        Vector3 forw = (Target.position - _lastPos) / Time.deltaTime;
        forw.y = 0; 
        // A squared speed threshold of 0.7 is about 0.84 units per second; slower targets keep the
        // last heading, so the camera does not swing when the target stops.
        if( forw.sqrMagnitude > 0.7f )
		{
			_currentVelocity = Vector3.Lerp(_currentVelocity, forw, VelocityDamping * Time.deltaTime);
			// Atan2(x, z) measures yaw from +z, matching Unity's y angle; a velocity of (1, 0, 0)
			// gives 90 degrees.
			_wantedRotationAngle = Mathf.Atan2( _currentVelocity.x, _currentVelocity.z ) * Mathf.Rad2Deg;
		}
        _lastPos = Target.position;

        if (!FollowVelocity)
        {
            // Velocity is still tracked, but the heading just copies the target's yaw.
            _wantedRotationAngle = Target.eulerAngles.y;
        }

        // Eases linearly at 3 × HeightDamping units per second, for example 6 with the default of
        // 2.
        _dist = Mathf.MoveTowards(_dist, _wantedDistance, Time.deltaTime * HeightDamping * 3.0f);
        float wantedHeight = _wantedHeight;
        float currentRotationAngle = _transf.eulerAngles.y;
        float currentHeight = _transf.position.y;

        // Damp the rotation around the y-axis
        currentRotationAngle = Mathf.LerpAngle (currentRotationAngle, _wantedRotationAngle, RotationDamping * Time.deltaTime);

        // Damp the height
        currentHeight = Mathf.Lerp (currentHeight, wantedHeight, HeightDamping * Time.deltaTime);

        // Convert the angle into a rotation
        Quaternion currentRotation = Quaternion.Euler (0, currentRotationAngle, 0);

        Vector3 pos = Target.position;
        Quaternion rot = currentRotation;

        // Orbit control
        if (Orbit)
        {
            if (Input.touchCount > 0)
            {
                foreach (Touch touch in Input.touches)
                {
                    if (touch.phase == TouchPhase.Began)
                    {
                        // The start zone excludes the edges: on 1280×720, x must be between 256
                        // and 1024 and y between 288 and 576.
                        if (touch.position.x > Screen.width / 5 && touch.position.x < Screen.width / 5 * 4 && touch.position.y > Mathf.RoundToInt(Screen.height * 0.4f) && touch.position.y < Screen.height / 5 * 4)
                        {
                            // Only a finger that starts while no orbit is active takes control,
                            // and the break stops scanning this frame's remaining touches.
                            if (_orbitFingerId == -1)
                            {
                                // Starts from the camera's current yaw so the orbit begins without
                                // a jump.
                                _mouseX = _transf.eulerAngles.y;
                                _mouseY = _transf.eulerAngles.x;
                                _orbitActive = true;
                                _orbitFingerId = touch.fingerId;
                                _orbitTime = Time.time;
                                _lastTouchPos = touch.position;
                                _orbited = true;
                                break;
                            }
                        }
                    }
                    else if (touch.phase == TouchPhase.Moved)
                    {
                        if (touch.fingerId == _orbitFingerId)
                        {
                            // Refreshing this keeps the orbit yaw held for 1.5 seconds after the
                            // last movement.
                            _orbitTime = Time.time;
                            // With a sensitivity of 768, a 384-pixel drag adds 90 degrees.
                            float inputX = (touch.position.x - _lastTouchPos.x) * 180f / _sensitivity;
                            _lastTouchPos = touch.position;
                            _mouseX += inputX;
                        }
                    }
                    else if ((touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) && touch.fingerId == _orbitFingerId)
                    {
                        // The orbit finger lifting, or its touch cancelled by the system, ends the orbit.
                        _orbitActive = false;
                        _orbitFingerId = -1;
                    }
                }
            }

            // Holds the orbit yaw while a finger is down, for 1.5 seconds after activity, when
            // AutoRotateBack is off, or when the camera is locked after an orbit; otherwise rot
            // stays at the damped heading.
            if (_orbitActive || Time.time - _orbitTime < 1.5f || (!AutoRotateBack || (_lockWhenOrbited && _orbited)))
            {
                currentRotationAngle = _transf.eulerAngles.y;
                currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, _mouseX, Time.deltaTime * 4);
                rot = Quaternion.Euler(0, currentRotationAngle, 0);
            }
            else
            {
                // Resetting is harmless because the next orbit start reseeds _mouseX from the
                // camera.
                _mouseX = 0;
            }

        }


        // Set the position of the camera on the x-z plane to:
        // distance meters behind the target
        Vector3 wantedPos = pos;
        // wantedPos is the unobstructed ideal spot, using the full Distance and the
        // target-relative Height, and serves only as the raycast goal. pos uses the eased _dist
        // and the damped height.
        wantedPos -= rot * Vector3.forward * (Distance);
        pos -= rot * Vector3.forward * (_dist);
        wantedPos.y = Target.position.y + Height;
        pos.y = currentHeight;
        Vector3 offset = wantedPos - Target.position;
        RaycastHit hit;
        // A hit on a trigger updates neither goal, so the previous frame's goals remain.
        if (Physics.Raycast(Target.position, offset, out hit, offset.magnitude, CollisionLayers))
        {
            if (!hit.collider.isTrigger)
            {
                Debug.DrawLine(Target.position, hit.point, Color.red);
                _wantedHeight = hit.point.y;
                float heightAboveTarget = hit.point.y - Target.position.y;
                // Finds the horizontal part of the hit distance: a hit 5 away and 3 above the
                // target gives 4. The vertical offset cannot exceed the ray length, so the root
                // stays non-negative.
                _wantedDistance = Mathf.Sqrt(hit.distance * hit.distance - heightAboveTarget * heightAboveTarget);
            }
        }
        else
        {
            _wantedDistance = Distance;
            _wantedHeight = Target.position.y + Height;
        }
        // With Height 5 and a ratio of 0.5, the camera looks 2.5 above the target.
        Vector3 lookPos = Target.position + (Vector3.up * Height * TargetHeightRatio);
        if (pos.y < lookPos.y)
        {
            // When the camera sits below the look point, it aims slightly downward instead of
            // tilting up.
            lookPos.y = pos.y - 0.2f;
        }
        _transf.position = pos;
        _transf.LookAt (lookPos);
    }

    void OnEnable()
    {
        // Requires a Camera component on the same GameObject.
        this.GetComponent<Camera>().fieldOfView = FOV;
    }
}
