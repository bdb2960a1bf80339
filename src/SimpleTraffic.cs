/*
 * Drives a non-player vehicle along a chain of TrafficWaypoint triggers by setting its rigidbody
 * velocity and heading on each physics step. OnTriggerEnter advances the current target (_next)
 * and the look-ahead (_forward) waypoints, and registers the car on the waypoint it heads for.
 * FixedUpdate snaps the car to the ground, eases speed toward the waypoint limit and slows for
 * cars found by three forward raycasts. UpdateTrafficObstacles handles stop flags, occupied
 * priority waypoints and pedestrians. Speeds are kept in m/s while limits are in km/h, and
 * Priority with Depends breaks standoffs between stopped cars.
 */
using System;
using UnityEngine;
public class SimpleTraffic : MonoBehaviour
{
	public Transform[] Wheels;
	public float WheelRadius = 0.25f;

	public float MaxSpeed;

	public float BaseVolume = 0.2f;
	public float BasePitch = 1f;

	public LayerMask Ground, Traffic;

	public float GroundOffset = 1f;

	public Transform RaycastOrigin, Raycast1, Raycast2;

	public float TravelDistance;

	public int Priority;
	private Transform _transf;
	private Rigidbody _body;

	private TrafficWaypoint _next, _forward, _last;

	private float _totalDistance;

	private float _speedLimit, _trafficCheckDistance, _speed, _distance, _fwddistance, _desiredSpeed;

	private bool _forced_drive;

	private int _brakeType; 
	private float _brakeAmount = -1f;

	private bool _visible;
	private float _nextRay;
	private RaycastHit _lastHit, _groundHit;
	private bool _hit;

	public int BodyColorSlot = 1;
	public Renderer Body;
	public Renderer BrakeLight;
	public Renderer TurnLeftLight;
	public Renderer TurnRightLight;
	private Material _brakeMat;
	private Material _turnLeftMat;
	private Material _turnRightMat;
	private float _brakeIntensity;
	private float _turnIntensity;
	private float _turnBlinkTime;

	private AudioSource _audio;
	
	private TurnDirection _turn;

	private IWGameManager _iwg;

	private void Awake()
	{
		_transf = transform;
		_body = GetComponent<Rigidbody>();
		_audio = GetComponent<AudioSource>();
		_iwg = GameManager.Instance() as IWGameManager;
	}

	private void Start()
	{
		// MaxValue marks "no priority yet". OnTriggerEnter picks a random value at the first
		// waypoint.
		Priority = int.MaxValue;

		if (BrakeLight)
		{
			// Reading Renderer.material gives this renderer its own material instance, so setting
			// _Intensity lights only this car.
			_brakeMat = BrakeLight.material;
			BrakeLight.material = _brakeMat;
		}

		if (TurnLeftLight != null && TurnRightLight != null)
		{
			_turnLeftMat = TurnLeftLight.material;
			TurnLeftLight.material = _turnLeftMat;

			_turnRightMat = TurnRightLight.material;
			TurnRightLight.material = _turnRightMat;
		}
	}

	private void FixedUpdate()
	{
		if (_next == null)
			return;

		// Previous step's speed, compared with the new value below to drive the brake light and
		// engine audio.
		float speed = _desiredSpeed;

		// Objects named SpeedBump are skipped, so the car is never snapped onto them.
		if (Physics.Raycast(_transf.position, -_transf.up, out _groundHit, 5.0f, Ground.value) == true && _groundHit.transform.name != "SpeedBump")
		{
			_transf.position = _groundHit.point;
			_transf.Translate(_transf.up * GroundOffset, Space.World);
			_transf.rotation = Quaternion.FromToRotation(_transf.up, _groundHit.normal) * _transf.rotation;
		}

		_speed = _desiredSpeed * 3.6f;
		// Look-ahead is half the speed in km/h, clamped to 5–30. For example, 36 km/h checks 18
		// units ahead, and 80 km/h checks 30.
		_trafficCheckDistance = Mathf.Clamp(_speed / 2.0f, 5.0f, 30.0f);

		Vector3 fwd = _transf.forward, target;
		if (_iwg.NeedFreeRoad(_transf.position) == true)
		{
			target = _next.Transf.position;
			// Aims 2 units to the right of the waypoint along the waypoint's own right axis and
			// signals a right turn.
			target += _next.Transf.TransformDirection(Vector3.right * 2.0f);
			target -= _transf.position;
			_turn = TurnDirection.Right;
		}
		else
		{
			target = _next.Transf.position - _transf.position;
		}

		float sl = _speedLimit / 3.6f;

		// Slows toward the limit at 4 m/s per second and speeds up at 2. For example, a 50 km/h
		// limit is about 13.9 m/s.
		if (_desiredSpeed > sl)
		{
			_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, sl, Time.deltaTime * 4.0f);
		}
		else
		{
			_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, sl, Time.deltaTime * 2.0f);
		}
		
		if(_nextRay < Time.time)
		{
			// The first ray that hits sets _lastHit. Casts run 0.04 s apart after a hit and 0.08 s
			// apart otherwise, and _hit keeps its value in between.
			if (Physics.Raycast (RaycastOrigin.position, fwd, out _lastHit, _trafficCheckDistance, Traffic.value) ||
            	Physics.Raycast (Raycast1.position, fwd, out _lastHit, _trafficCheckDistance, Traffic.value) ||
            	Physics.Raycast (Raycast2.position, fwd, out _lastHit, _trafficCheckDistance, Traffic.value))
			{
			_nextRay = Time.time + 0.04f;
				_hit = true;
			}
			else
			{
				_hit = false;
			_nextRay = Time.time + 0.08f;
			}
		}
		
		
		if (_hit)
		{
			// Closer hits pull harder. At 10–16 units the speed eases toward a third, at 3–10
			// toward a quarter, at 0.5–3 toward zero, and under 0.5 it stops at once. Beyond 16
			// only the creep logic runs. A waypoint result applies only if it is lower still.
			if (_lastHit.distance < 16.0f && _lastHit.distance >= 10.0f)
            		{
				_desiredSpeed = Mathf.MoveTowards (_desiredSpeed, _desiredSpeed / 3f, Time.deltaTime * 10f);
			
				float neededSpeed = UpdateTrafficObstacles();
				if (neededSpeed >= 0.0f && neededSpeed < _desiredSpeed)
              				_desiredSpeed = neededSpeed;
            		}
			else if (_lastHit.distance < 10.0f && _lastHit.distance >= 3.0f)
           		 {
				_desiredSpeed = Mathf.MoveTowards (_desiredSpeed, _desiredSpeed / 4f, Time.deltaTime * 12f);
				
				float neededSpeed = UpdateTrafficObstacles ();
				if (neededSpeed >= 0.0f && neededSpeed < _desiredSpeed)
				   _desiredSpeed = neededSpeed;
			}
			else if (_lastHit.distance < 3.0f && _lastHit.distance >= 0.5f)
            		{
				_desiredSpeed = Mathf.MoveTowards (_desiredSpeed, 0f, Time.deltaTime * 24f);
				
				float neededSpeed = UpdateTrafficObstacles ();
				if (neededSpeed >= 0.0f && neededSpeed < _desiredSpeed)
				    _desiredSpeed = neededSpeed;
			}
			else if (_lastHit.distance < 0.5f)
                		_desiredSpeed = 0f;

			if (_forced_drive)
			{
				// While forced, the car creeps toward 3 m/s through the blockage, gaining 1 m/s
				// per second.
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, 3.0f, Time.deltaTime);
			}
			else if (_speed < 0.1f)
            		{
				GameObject go = GetRigidbodyGameObject (_lastHit.transform);
                		if (go != null)
                		{
                  			SimpleTraffic traffic = go.GetComponent<SimpleTraffic>();
					if (traffic && traffic._speed < 0.1f)
					{
						if (traffic.Depends(this))
							_forced_drive = true;
						else if (Priority > traffic.Priority)
							_forced_drive = true;
					}
				}
            		}

		}
		else
		{
			_forced_drive = false;

			// With no car ahead, the waypoint result replaces the speed outright instead of only
			// when lower.
			float neededSpeed = UpdateTrafficObstacles();
			
			if (neededSpeed >= 0.0f)
                		_desiredSpeed = neededSpeed;
		}

		if (_desiredSpeed > 0f && _visible == true)
		{
			float dist = Time.deltaTime * _desiredSpeed;
			// Converts distance into wheel revolutions. For example, 0.2 m on a 0.25 radius wheel
			// (1.571 m around) is about 0.127 turns, or 45.8°. Wheels spin only while visible.
			float rotAng = dist / (2 * Mathf.PI * WheelRadius);
			foreach (Transform w in Wheels)
				w.Rotate(360f * rotAng, 0f, 0f);
		}

		if (speed != _desiredSpeed && _audio)
		{
			_audio.volume = Mathf.Clamp01 (BaseVolume * _desiredSpeed / 10f) * LocalPlayer.Instance ().SoundFxVolume;
			_audio.pitch = 0.5f + BasePitch * _desiredSpeed / 10f;
		}

		_body.velocity = fwd * _desiredSpeed;
		// Angular velocity is cleared so collisions cannot spin the body. Heading is set directly
		// below.
		_body.angularVelocity = Vector3.zero;

		if (_desiredSpeed > 0.1f)
		{
			target.y = 0.0f;
			// Turn rate scales with the heading error times a factor: 2 up to 20 km/h, or km/h
			// divided by 10 above that. For example, at 60 km/h a 30° error turns up to 3.6° in a
			// 0.02 s step.
			_transf.rotation = Quaternion.RotateTowards(_transf.rotation, Quaternion.LookRotation(target), Time.deltaTime * Vector3.Angle(target, fwd) * ( _speed <= 20 ? 2 : _speed / 10));
		}

		// The brake light is lit on any step where speed dropped. SetFloat is called only when the
		// intensity changes.
		if (speed > _desiredSpeed && _brakeMat != null)
		{
			if (_brakeIntensity != 1f)
			{
				_brakeIntensity = 1f;
				_brakeMat.SetFloat("_Intensity", _brakeIntensity);
			}
		}
		else if(_brakeIntensity != 0f && _brakeMat != null)
		{
			_brakeIntensity = 0f;
			_brakeMat.SetFloat("_Intensity", _brakeIntensity);
		}

		if (_turnLeftMat != null && _turnRightMat != null)
		{
			if (_turn != TurnDirection.None)
			{
				if (_turnBlinkTime < Time.time)
				{
					_turnBlinkTime = Time.time + 0.4f;

					// Toggles between 0 and 1 every 0.4 s on the signalled side and keeps the
					// other side dark.
					_turnIntensity = 1.0f - _turnIntensity;
					if (_turn == TurnDirection.Left)
					{
						_turnLeftMat.SetFloat("_Intensity", _turnIntensity);
						_turnRightMat.SetFloat("_Intensity", 0f);
					}
					else
					{
						_turnLeftMat.SetFloat("_Intensity", 0f);
						_turnRightMat.SetFloat("_Intensity", _turnIntensity);
					}
				}
			}
			else if (_turnIntensity != 0f)
			{
				_turnIntensity = 0f;
				_turnRightMat.SetFloat("_Intensity", _turnIntensity);
				_turnLeftMat.SetFloat("_Intensity", _turnIntensity);
			}
		}
	}
	
	private void OnTriggerEnter(Collider col)
	{
		TrafficWaypoint wp = col.GetComponent<TrafficWaypoint>();
		if (wp == null)
			return;

		float ang = Vector3.Angle(_transf.forward, wp.transform.forward);

		// Waypoints facing 90° or more away from the car's heading belong to other lanes and are
		// ignored.
		if (ang >= 90f)
			return;

		if (_next == null)
        	{
			if (Priority == int.MaxValue)
				Priority = UnityEngine.Random.Range(0, int.MaxValue);

            		_next = wp;
        	}

        	// Only the waypoint the car heads for advances the route. Other triggers are passed
        	// through.
        	if (_next != wp)
            		return;

		_last = _next;

		TrafficWaypoint temp;
		// Reuses the stored look-ahead so the branch already chosen is the one followed.
		if (_forward != null)
			temp = _forward;
		else
			temp = GetNextWaypoint(_next);

		if(temp)
		{
			_forward = GetNextWaypoint(temp);
			if (_forward)
			{
				_fwddistance = (temp.transform.position - _forward.transform.position).magnitude;

				UpdateNextWaypoint(temp);
			}
			else
			{
				// With no waypoint after temp, the car is reported to TrafficSystem while keeping
				// its current target.
				TrafficSystem.Instance().RemoveRunning(gameObject);
			}
		}
		else
		{
			// With no further waypoint, _next becomes null, which stops FixedUpdate from driving.
			_next = temp;
			TrafficSystem.Instance().RemoveRunning(gameObject);
		}

		if (_last != null)
		{
			// The indicator comes from the waypoint just passed, otherwise from the new target,
			// otherwise from the look-ahead.
			if (_last.Turn != TurnDirection.None)
				_turn = _last.Turn;
			else if (_next != null)
			{
				if (_next.Turn != TurnDirection.None)
					_turn = _next.Turn;
				else if(_forward != null)
					_turn = _forward.Turn;
			}
		}
	}

	/// <summary>
	/// Asks wp for a successor until it yields null or one with a non-negative SpeedLimit. After
	/// 101 calls the last answer is returned as it is.
	/// </summary>
	private TrafficWaypoint GetNextWaypoint(TrafficWaypoint wp)
	{
		int i = 0;
		TrafficWaypoint next;
		do
		{
			next = wp.GetNextWaypoint();
			i++;

			if(i > 100)
				break;

		} while(next != null && next.SpeedLimit < 0f);

		return next;
	}

	private void UpdateNextWaypoint(TrafficWaypoint temp)
	{
		// Waypoints list the vehicles approaching them, and Depends and the priority checks read
		// those lists.
		_next.RemoveSimpleVehicle (this);
		temp.AddSimpleVehicle (this);
		_next = temp;

		// Adds the straight-line length of the leg just finished, measured when that leg began.
		TravelDistance += _totalDistance;
		_totalDistance = (_next.transform.position - _transf.position).magnitude;

		if (_forward.SpeedLimit < _next.SpeedLimit)
		{
			float fs = (_forward.transform.position - _next.transform.position).sqrMagnitude;
			// A slower look-ahead within 8 units (64 squared) blends the limit by squared
			// distance. For example, 4 units apart with limits 30 and 50 gives 30 + 0.25·20 = 35.
			if (fs < 64f)
				_speedLimit = Mathf.Lerp(_forward.SpeedLimit, _next.SpeedLimit, fs / 64f);
			else
				_speedLimit = _next.SpeedLimit;
		}
		else
		{
			_speedLimit = _next.SpeedLimit;
		}
	}

	private float UpdateTrafficObstacles()
	{
		// Returns -1 when no waypoint constraint applies, otherwise the speed for this step.
		// Checks run in a fixed order and the first match wins.
		float neededSpeed = -1f;

		_distance = (_next.Transf.position - RaycastOrigin.position).magnitude;

		if (_next.Stop)
		{
			float tti = GetTimeToImpact (_desiredSpeed, _distance);
			neededSpeed = StopVehicleImpact (tti, 1);

			// Within 1 unit of a stop waypoint the car is halted outright.
			if (_distance < 1f)
			{
				_body.velocity = Vector3.zero;
				_body.angularVelocity = Vector3.zero;
				neededSpeed = 0f;
			}

			return neededSpeed;
		}

		if (_next != null && _next.AdditionalPriorities != null && _next.AdditionalPriorities.Length > 0)
		{
			foreach (TrafficWaypoint w in _next.AdditionalPriorities)
			{
				if (w.GetSimpleVehicleCount() > 0)
				{
					float tti = GetTimeToImpact (_desiredSpeed, _distance);
					return StopVehicleTime (tti, 2);
				}
			}
		}

		if (_forward != null && _forward.AdditionalPriorities != null && _forward.AdditionalPriorities.Length > 0)
		{
			foreach (TrafficWaypoint w in _forward.AdditionalPriorities)
			{
				if (w == null)
					continue;
				if (w.GetSimpleVehicleCount() > 0)
				{
					// This check measures to the middle of the leg from the target to the
					// look-ahead.
					float tti = GetTimeToImpact (_desiredSpeed, _distance + _fwddistance / 2);
					return StopVehicleTime (tti, 3);
				}
			}
		}

		if (_next.Characters.Count > 0)
		{
			float tti = GetTimeToImpact (_desiredSpeed, _distance);
			return StopVehicleImpact (tti, 4);
		}

		if (_forward != null)
		{
			// A stop or pedestrians at the look-ahead halve the limit in advance.
			if (_forward.Stop || _forward.Characters.Count > 0)
				_speedLimit = _next.SpeedLimit / 2.0f;
			else
				_speedLimit = _next.SpeedLimit;
		}
		else
		{
			_speedLimit = _next.SpeedLimit;
		}

		// Clears the braking record so the next stop starts fresh.
		_brakeAmount = -1f;
		_brakeType = 0;

		return neededSpeed;
	}

	private float StopVehicleImpact(float tti, int type)
	{
		if (_brakeAmount < 0f || type != _brakeType)
		{
			// _brakeAmount and _brakeType are recomputed only when a new kind of stop begins.
			_brakeAmount = _desiredSpeed / tti;
			_brakeType = type;
		}
		
		// The Lerp fraction is speed²/distance·dt. For example, 10 m/s at 20 units gives 0.1 at dt
		// 0.02 and returns 9. Zero distance gives an unbounded fraction that Lerp clamps,
		// returning 0.
		return Mathf.Lerp (_desiredSpeed, 0f, _desiredSpeed / tti * Time.deltaTime);
	}

	private float StopVehicleTime(float brakeTime, int type)
	{
		if (_brakeAmount < 0f || _brakeType != type)
		{
			_brakeAmount = _desiredSpeed / brakeTime;
			_brakeType = type;
		}
		
		// Slows linearly by speed divided by time each second. For example, 10 m/s over a 2 s time
		// to impact loses 0.1 m/s per 0.02 s step.
		return Mathf.MoveTowards (_desiredSpeed, 0f, _desiredSpeed / brakeTime * Time.deltaTime);
	}

	private float GetTimeToImpact(float speed, float distance)
	{
		// A stopped car gets a large sentinel time so the braking divisions stay finite.
		if (speed <= 0f)
			return 10000.0f;
		
		if (distance <= 0f)
			return 0f;
		
		return distance / speed;
	}

	/// <summary>
	/// True when other is registered on one of this car's target priority waypoints.
	/// </summary>
	private bool Depends(SimpleTraffic other)
	{
		if (_next == null || _next.AdditionalPriorities.Length == 0)
			return false;
		
		foreach (TrafficWaypoint w in _next.AdditionalPriorities)
		{
			foreach (SimpleTraffic v in w.SimpleVehicles)
			{
				if (v == other)
					return true;
			}
		}
		
		return false;
	}
	
	public void Suspend()
	{
		// A kinematic body and a disabled component freeze the car in place without removing it.
		GetComponent<Rigidbody> ().isKinematic = true;

		if (GetComponent<AudioSource> ())
			GetComponent<AudioSource> ().enabled = false;
			
		enabled = false;
	}

	public void Resume()
	{
		if (GetComponent<AudioSource> ())
			GetComponent<AudioSource> ().enabled = true; 

		enabled = true;
	
		GetComponent<Rigidbody> ().isKinematic = false;
	}

	public void Reset()
	{
		// Unregisters from its target so waypoint occupancy stays correct. The next waypoint
		// trigger then starts the route again.
		if (_next != null)
			_next.RemoveSimpleVehicle(this);
		_next = null;
		_forward = null;
	}

	public void SetVisible(bool visible)
	{
		_visible = visible;
	}

	public static GameObject GetRigidbodyGameObject (Transform tf)
	{
		// Walks up from the hit collider to the first object with a Rigidbody, and returns the top
		// of the hierarchy if none has one.
		Transform parent = tf;

		if (parent.GetComponent<Rigidbody> () != null)
			return parent.gameObject;
		
		while (parent.parent != null)
		{
			parent = parent.parent;
			
			if (parent.GetComponent<Rigidbody> () != null)
				return parent.gameObject;
		}
		
		return parent.gameObject;
	}

	public bool IsDepending(Transform transf)
	{
		// Uses SSTools.IsParentTransform to test transf against the target and look-ahead
		// waypoints.
		return (_next != null && SSTools.IsParentTransform(_next.Transf, transf)) || (_forward != null && SSTools.IsParentTransform(_forward.Transf, transf));
	}
}
