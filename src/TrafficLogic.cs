/*
 * Drives an AI traffic car on top of VehicleController. Each physics step FixedUpdate aims at the
 * next waypoint and sphere-casts ahead for traffic. It turns the hit distance, or the waypoint
 * rules in UpdateTrafficObstacles, into a desired speed. It then converts heading and speed error
 * into steer, throttle and brake, updates the light materials and passes the inputs to the base
 * class. OnTriggerEnter advances the waypoints and moves this car's priority registration to the
 * new _next. Nothing runs until Next is assigned.
 */
using UnityEngine;
using EVP;
using System;
using System.Collections.Generic;


public class TrafficLogic : VehicleController {
	public float GroundOffset;
	public LayerMask Traffic;
    public Transform RaycastOrigin;
	public int BodyColorSlot = 1;
	public float TravelDistance;
	/// <summary>
	/// Random tie-breaker set in Awake; when two stopped cars face each other, only the one with
	/// the higher value is forced to drive.
	/// </summary>
	public int Priority;

	public GameObject[] Suspendables;
	public Renderer Body;
	public Renderer BrakeLight;
	public Renderer TurnLeftLight;
	public Renderer TurnRightLight;

    public bool XMalfunc;

	/// <summary>
	/// _next is the current target and the waypoint this car is registered on; _forward is the one
	/// after it, used for look-ahead limits and priority checks; _last is the one just passed.
	/// </summary>
	TrafficWaypoint _next;
	TrafficWaypoint _forward;
	TrafficWaypoint _last;
	CarControlStub _control;
    float _speed;
	float _desiredSpeed;
	float _distance;
	float _fwddistance;
	float _totalDistance;
	float _trafficCheckDistance;
	float _speedLimit;
	/// <summary>
	/// Set when a deadlock is detected and cleared as soon as the sphere cast hits nothing.
	/// </summary>
	bool _forced_drive;

	int _brakeType;
    Transform _transf;
	Rigidbody _body;
    CarControlStub _lastControl;
	float _nextRay;
	RaycastHit _lastHit;
	RaycastHit _groundHit;
	bool _hit;
	float _brakeAmount = -1.0f;
	Material _brakeMat;
	Material _turnLeftMat;
	Material _turnRightMat;
	float _brakeIntensity;
	float _turnIntensity;
	float _turnBlinkTime;
	bool _doRaycast;
	/// <summary>
	/// Zero disables the malfunction check; Reset arms it ten seconds ahead.
	/// </summary>
	float _nextRayCheckTime;
	bool _malfunction;
	int _malfwpcount;
    float _speedms;
	TurnDirection _turn;
    List<AudioSource> _audioState = new List<AudioSource>();

	SSTools.IsCallbackArg _clearRoadCallback;
	public SSTools.IsCallbackArg ClearRoadCallback {
		get {
			return _clearRoadCallback;
		}
		set {
			_clearRoadCallback = value;
		}
	}

    public float Speed {
        get {
            return _speed;
        }
    }

	public float Distance {
		get {
			return _distance;
		}
	}

	public TrafficWaypoint Next {
		get {
			return _next;
		}
		set {
			_next = value;
		}
	}

	public bool DoRaycast {
		get {
			return _doRaycast;
		}
		set {
			_doRaycast = value;
		}
	}

    /// <summary>
    /// Copies the planned control into the base-class outputs. At 0.5 m/s or less, a brake or
    /// throttle that was zero on the previous call and is pressed now reads zero for this one call,
    /// with the other input also zero. For example, throttle 0 then 0.8 yields 0 now and 0.8 next
    /// step.
    /// </summary>
    protected void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear) {
        handbrakeInput = 0;
        clutchInput = 0;
        startEngineInput = false;
        targetGear = 0;
        steerInput = _control.steerInput;
        
        if (_body.velocity.magnitude <= 0.5f) {
            if (_control.brakeInput > 0 && _lastControl.brakeInput == 0) {
                brakeInput = 0;
                throttleInput = 0;
            } else if (_control.motorInput > 0 && _lastControl.motorInput == 0) {
                brakeInput = 0;
                throttleInput = 0;
            } else {
                throttleInput = _control.motorInput;
                brakeInput = _control.brakeInput;
            }
        } else {
            throttleInput = _control.motorInput;
            brakeInput = _control.brakeInput;
        }

        _lastControl.brakeInput = _control.brakeInput;
        _lastControl.motorInput = _control.motorInput;
    }

	void Awake() {
		_transf = transform;
		Priority = UnityEngine.Random.Range(0, int.MaxValue);
		_control = new CarControlStub();
        _lastControl = new CarControlStub();
        

		if (RaycastOrigin == null) {
			RaycastOrigin = transform;
		}
		
        _control.steerMax = 35;
		_transf = transform;
		_body = GetComponent<Rigidbody>();

		if (BrakeLight) {
			// Reading Renderer.material gives this renderer its own material instance, so
			// intensity changes light only this car.
			_brakeMat = BrakeLight.material;
			BrakeLight.material = _brakeMat;
		}
		if (TurnLeftLight != null && TurnRightLight != null) {
			_turnLeftMat = TurnLeftLight.material;
			TurnLeftLight.material = _turnLeftMat;

			_turnRightMat = TurnRightLight.material;
			TurnRightLight.material = _turnRightMat;
		}
	}
	
	protected override void FixedUpdate() {
		if (_next == null) {
			return;
		}

        _speedms = _body.velocity.magnitude;
		// Speed reports the target speed in km/h, not the measured one; _speedms is the measured
		// speed in m/s.
		_speed = _desiredSpeed * 3.6f;
		
		// Look-ahead grows with target speed: 36 km/h gives 18 m, clamped to 5..50 m.
		_trafficCheckDistance = Mathf.Clamp(_speed / 2, 5, 50);

		Vector3 fwd = _transf.forward;
		Vector3 nwdir;
		// A malfunctioning car aims 2.5 m to the waypoint's right with hazards on and stops
		// scanning for traffic.
		if (_malfunction) {
            _doRaycast = false;
            _hit = false;
            nwdir = _next.Transf.position;
            nwdir += _next.Transf.TransformDirection(Vector3.right * 2.5f);
            nwdir -= _transf.position;
            _turn = TurnDirection.Hazards;
        } else if (ClearRoadCallback != null && ClearRoadCallback.Invoke(_transf.position)) {
            nwdir = _next.Transf.position;
            nwdir += _next.Transf.TransformDirection(Vector3.right * 1.25f);
            nwdir -= _transf.position;
            _turn = TurnDirection.Right;
        } else {
            nwdir = _next.Transf.position - _transf.position;
        }
		
		// The sphere cast repeats every 0.04 s while something is hit and every 0.08 s otherwise.
		if (_doRaycast && _nextRay < Time.time) {
			if (Physics.SphereCast(RaycastOrigin.position, 1.1f, fwd, out _lastHit, _trafficCheckDistance, Traffic.value, QueryTriggerInteraction.Ignore)) {
				_nextRay = Time.time + 0.04f;
				_hit = true;
			} else {
				_hit = false;
				_nextRay = Time.time + 0.08f;
			}

			// Every 10 s once armed, a 12 m ray down from 10 m above the car looks for the Traffic
			// layer; finding none, or XMalfunc set, switches to malfunction until Reset.
			if (_nextRayCheckTime > 0 && _nextRayCheckTime < Time.time && IWPlayer.Instance != null) {
				if (XMalfunc || !Physics.Raycast(_transf.position + new Vector3(0, 10, 0), Vector3.down, 12f, Traffic.value, QueryTriggerInteraction.Ignore)) {
					_malfunction = true;
					_nextRayCheckTime = 0;
				} else {
					_nextRayCheckTime = Time.time + 10;
				}
			}
		}
		
		if (_hit) {
			// The closer the hit, the harder the cut. At 15–25 m the target eases toward a third
			// of itself plus 2, so 12 m/s heads for 6. Under 0.5 m the body is frozen. Waypoint
			// rules may only lower the result, and hits at 25 m or beyond leave the target
			// unchanged.
			if (_lastHit.distance < 25 && _lastHit.distance >= 15) {
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, _desiredSpeed / 3.0f + 2, Time.deltaTime * 10.0f);
				
				float spd1 = UpdateTrafficObstacles();
				if (spd1 >= 0 && spd1 < _desiredSpeed) {
					_desiredSpeed = spd1;
				}
			} else if (_lastHit.distance < 15 && _lastHit.distance >= 5) {
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, _desiredSpeed / 4.0f + 2, Time.deltaTime * 12.0f);
				float spd1 = UpdateTrafficObstacles();
				if (spd1 >= 0 && spd1 < _desiredSpeed) {
					_desiredSpeed = spd1;
				}
			} else if (_lastHit.distance < 5 && _lastHit.distance >= 2) {
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, 3, Time.deltaTime * 18);
				float spd1 = UpdateTrafficObstacles();
				if (spd1 >= 0 && spd1 < _desiredSpeed) {
					_desiredSpeed = spd1;
				}
			} else if (_lastHit.distance < 2 && _lastHit.distance >= 0.5f) {
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, 0, Time.deltaTime * 24);
				float spd1 = UpdateTrafficObstacles();
				if (spd1 >= 0 && spd1 < _desiredSpeed) {
					_desiredSpeed = spd1;
				}
			} else if (_lastHit.distance < 0.5f) {
				_body.velocity = Vector3.zero;
				_body.angularVelocity = Vector3.zero;
				_desiredSpeed = 0;
			}
			
			

			if (_forced_drive) {
				_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, 3.0f, Time.deltaTime);
			} else if (_body.velocity.magnitude < 0.1f) {
				GameObject go = GetRigidbodyGameObject(_lastHit.transform);
				if (go != null) {
					TrafficLogic tc = go.GetComponent<TrafficLogic>();
					if (tc) {
						if (tc._body.velocity.magnitude < 0.1f) {
							// Detect possible deadlock situation
							if (tc.Depends(this)) {
								_forced_drive = true;
							} else if (Vector3.Angle(fwd, tc._transf.forward) > 90 && Priority > tc.Priority) {
								_forced_drive = true;
							}
						}
					}
				}
			}
				
			

		} else {
			_forced_drive = false;
			float speed = UpdateTrafficObstacles();
			// -1 means there is no constraint; a car held at zero stays held.
			if (speed >= 0) {
				_desiredSpeed = speed;
            } else if (_malfunction) {
                // Drives at 4 m/s until within 4 m of the aim point, then stops.
                if (nwdir.sqrMagnitude > 16) {
                    _desiredSpeed = 4;
                } else {
                    _desiredSpeed = 0;
                }
			} else {
				float spd2 = _speedLimit / 3.6f;
				// Above the limit the car eases down at 5 m/s per second, otherwise toward it at 4.
				if (_desiredSpeed > spd2) {
					_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, spd2, Time.deltaTime * 5);
				} else {
					_desiredSpeed = Mathf.MoveTowards(_desiredSpeed, spd2, Time.deltaTime * 4);
				}
			}
		}

        
		// Blends 70% direction to the aim point with 30% of the waypoint's heading, so the car
		// lines up with the lane as it arrives.
		float angle1 = SidedAngle(fwd, nwdir);
		float angle2 = SidedAngle(fwd, _next.Transf.forward);
		angle1 = 0.7f * angle1 + 0.3f * angle2;
    	
		// Mathf.Lerp clamps its factor, so steer is |angle|/35 up to full lock: 17.5° gives 0.5,
		// past 35° gives 1.
		_control.steerInput = Mathf.Lerp(0, 1, Math.Abs(angle1) / _control.steerMax);
        _control.steerInput = angle1 <= 0 ? -_control.steerInput : _control.steerInput;
		_control.steerInput = Mathf.Clamp(_control.steerInput, -1, 1);
        
		
		// A target of zero means full brake. Otherwise the speed error e maps over 4 m/s: too slow
		// gives throttle Lerp(0.1, 1, e/4), at least 0.75 below 3 m/s, so e = 2 gives 0.55. At or
		// above target the brake is Lerp(0.1, 1, -e/4), so matching speed still brakes at 0.1.
		if (_desiredSpeed == 0) {
			_control.brakeInput = 1;
			_control.motorInput = 0;
		} else {
			float spd = _desiredSpeed - _speedms;
			if (_speedms < _desiredSpeed) {
				_control.brakeInput = 0;
				if (_speedms < 3) {
					_control.motorInput = Mathf.Max(0.75f, Mathf.Lerp(0.1f, 1.0f, spd / 4));
				} else {
					_control.motorInput = Mathf.Lerp(0.1f, 1.0f, spd / 4);
				}
			} else {
				_control.brakeInput = Mathf.Lerp(0.1f, 1.0f, -spd / 4);
				_control.motorInput = 0;
			}
		}

		if (_brakeMat != null) {
			if (_control.brakeInput > 0.1f) {
				if (_brakeIntensity != 1f) {
					_brakeIntensity = 1f;
					_brakeMat.SetFloat("_Intensity", _brakeIntensity);
				}
			} else {
				if (_brakeIntensity != 0f) {
					_brakeIntensity = 0f;
					_brakeMat.SetFloat("_Intensity", _brakeIntensity);
				}
			}
		}

		if (_turnLeftMat != null && _turnRightMat != null) {
			if (_turn != TurnDirection.None) {
				// Blinks by inverting the intensity every 0.4 s; any direction other than Left or
				// Right lights both sides.
				if (_turnBlinkTime < Time.time) {
					_turnBlinkTime = Time.time + 0.4f;
					_turnIntensity = 1 - _turnIntensity;
					if (_turn == TurnDirection.Left) {
						_turnLeftMat.SetFloat("_Intensity", _turnIntensity);
						_turnRightMat.SetFloat("_Intensity", 0);
					} else if (_turn == TurnDirection.Right) {
						_turnLeftMat.SetFloat("_Intensity", 0);
						_turnRightMat.SetFloat("_Intensity", _turnIntensity);
					} else {
						_turnLeftMat.SetFloat("_Intensity", _turnIntensity);
						_turnRightMat.SetFloat("_Intensity", _turnIntensity);
					}
				}
			} else if (_turnIntensity != 0f) {
				_turnIntensity = 0f;
				_turnRightMat.SetFloat("_Intensity", _turnIntensity);
				_turnLeftMat.SetFloat("_Intensity", _turnIntensity);
			}
		}

		float clutchInput;
        bool startEngineInput;
        int targetGear;
		
		// Fills the inherited throttle, brake, steer and handbrake inputs before base.FixedUpdate;
		// clutch, engine start and gear are discarded.
		GetInput(out throttleInput, out brakeInput, out steerInput, out handbrakeInput, out clutchInput, out startEngineInput, out targetGear);
		
		base.FixedUpdate();
	
	}
	
	/// <summary>
	/// Returns a target speed in m/s, or -1 when no rule applies. It checks in order: a stop
	/// waypoint, vehicles on the priority waypoints of _next and then _forward, and characters on
	/// _next. It also refreshes _distance and, when no rule applies, _speedLimit.
	/// </summary>
	private float UpdateTrafficObstacles() {
        float spd1 = -1;

        _distance = (_next.Transf.position - RaycastOrigin.position).magnitude;

        if (_next.Stop) {
            // Eases from the waypoint limit to 2 m/s: 5/(d+0.1) is 0.5 at 9.9 m, so 36 km/h gives
            // 6 m/s. Inside 1 m and below 5.5 m/s the car is snapped to rest.
            spd1 = Mathf.Lerp(_next.SpeedLimit / 3.6f, 2, 5 / (_distance + 0.1f));
            if (_distance < 1 && _speedms < 5.5f) {
                _body.velocity = Vector3.zero;
                _body.angularVelocity = Vector3.zero;
                spd1 = 0;
            }

            return spd1;
		}

		if (_next != null && _next.AdditionalPriorities != null && _next.AdditionalPriorities.Length > 0) {
			foreach (TrafficWaypoint tw in _next.AdditionalPriorities) {
				if (tw.GetPriorityVehicleCount() > 0) {
					float tti = GetTimeToImpact(_desiredSpeed, _distance);
					// Slows so the car would reach zero on arrival; the integer tags the reason,
					// and a change of reason restarts the plan.
					return StopVehicleTime(tti, 2);
				}
			}
		}
		if (_forward != null && _forward.AdditionalPriorities != null && _forward.AdditionalPriorities.Length > 0) {
			foreach (TrafficWaypoint tw in _forward.AdditionalPriorities) {
				if (tw == null) continue;
				if (tw.GetPriorityVehicleCount() > 0) {
					float tti = GetTimeToImpact(_desiredSpeed, _distance + _fwddistance / 2.0f);
					return StopVehicleTime(tti, 3);
				}
			}
		}

		if (_next.Characters.Count > 0) {
			float tti = GetTimeToImpact(_desiredSpeed, _distance);
			return StopVehicleImpact(tti, 4);
		}


		if (_forward != null) {
			if (_forward.Stop || _forward.Characters.Count > 0) {
				// A stop or people at _forward halve the limit; otherwise it shifts toward
				// _forward's by 1/(d+0.1), fully at 0.9 m.
				_speedLimit = _next.SpeedLimit / 2.0f;
			} else {
				_speedLimit = Mathf.Lerp(_next.SpeedLimit, _forward.SpeedLimit, 1.0f / (_distance + 0.1f));
			}
		} else {
			_speedLimit = _next.SpeedLimit;
		}

		_brakeAmount = -1;
		_brakeType = 0;
		return spd1;
	}
	
	/// <summary>
	/// Lerps toward zero by target/tti·dt per step: 10 m/s, tti 2 s and dt 0.02 give 9 m/s.
	/// </summary>
	private float StopVehicleImpact(float tti, int type) {
		if (_brakeAmount < 0 || type != _brakeType) {
			_brakeAmount = _desiredSpeed / tti;
			_brakeType = type;
		}
		return Mathf.Lerp(_desiredSpeed, 0, _desiredSpeed / tti * Time.deltaTime);
	}

	/// <summary>
	/// Lowers the target by a fixed step: 10 m/s over 2 s at dt 0.02 gives 9.9 m/s.
	/// </summary>
	private float StopVehicleTime(float brakeTime, int type) {
		if (_brakeAmount < 0 || _brakeType != type) {
			_brakeAmount = _desiredSpeed / brakeTime;
			_brakeType = type;
		}
		return Mathf.MoveTowards(_desiredSpeed, 0, _desiredSpeed / brakeTime * Time.deltaTime);
	}
    
    private void StopVehicleImpact(float tti) {
        _control.gearInput = 0;
        _control.motorInput = 0;
        _control.brakeInput = Mathf.Lerp(1.0f, 0, (tti - 1)/2);
    }

    private void StopVehicleTime(float brakeTime) {
        _control.gearInput = 0;
        _control.motorInput = 0;
        _control.brakeInput += Time.deltaTime / brakeTime;
        _control.brakeInput = Mathf.Clamp01(_control.brakeInput);
    }
	
    private float GetTimeToImpact(float speed, float distance) {
        if (speed <= 0) {
            return 10000;
        }

        if (distance <= 0) {
            return 0;
        }

        return distance / speed;
    }


	/// <summary>
	/// Returns the first transform upward from tf that carries a Rigidbody, else the root.
	/// </summary>
	public static GameObject GetRigidbodyGameObject(Transform tf) {
       Transform vehicle = tf;
       if (vehicle.GetComponent<Rigidbody>() != null)
       {
           return vehicle.gameObject;
       }

       while (vehicle.parent != null)
       {
           vehicle = vehicle.transform.parent;
           if (vehicle.GetComponent<Rigidbody>() != null)
           {
               return vehicle.gameObject;
           }
       }

       return vehicle.gameObject;
    }
	
	/// <summary>
	/// Ground-plane angle signed by the side of vec1 where vec2 lies: with vec1 forward, vec2 along
	/// +x gives +90.
	/// </summary>
	public static float SidedAngle(Vector3 vec1, Vector3 vec2) {
		vec1.y = 0;
		Vector3 left = Vector3.Cross(Vector3.up, vec1);
		vec2.y = 0;
		float angle = Vector3.Angle(vec2, vec1);
		float sign = Vector3.Dot(vec2, left) <= 0 ? -1 : 1;
		return sign * angle;
	}
	
	void OnTriggerEnter(Collider col) {
		// While malfunctioning, only two more trigger entries of any kind are processed.
		if (_malfwpcount > 1) return;
		if (_malfunction) {
			_malfwpcount++;
		}
		TrafficWaypoint _tw = col.GetComponent<TrafficWaypoint>();
		if (_tw == null) return;
		_SetNextWaypoint(_tw);
    }

	/// <summary>
	/// Acts only for the current _next and only if it faces within 90° of the car. If no waypoint
	/// follows, the car is removed from the running list.
	/// </summary>
	void _SetNextWaypoint(TrafficWaypoint tw) {
		float angle = Vector3.Angle(_transf.forward, tw.transform.forward);
		if(angle >= 90) return;
		
		if(_next != tw) return;
		
		_last = _next;
		TrafficWaypoint tmp;
		if(_forward != null) {
			tmp = _forward;
		} else {
			tmp = GetNextWaypoint(_next);
		}
		
		if(tmp) {
			_forward = GetNextWaypoint(tmp);
			
			if(_forward) {
				_fwddistance = (tmp.transform.position - _forward.transform.position).magnitude;
				UpdateNextWaypoint(tmp);
			} else {
				TrafficSystem.Instance().RemoveRunning(gameObject);
			}
		} else {
			_next = tmp;
			TrafficSystem.Instance().RemoveRunning(gameObject);
		}
		

		// Indicator: the passed waypoint's turn, else _next's, else _forward's, which may switch
		// it off.
		if (_last != null) {
			if (_last.Turn != TurnDirection.None) {
				_turn = _last.Turn;
			} else if (_next != null) {
				if (_next.Turn != TurnDirection.None) {
					_turn = _next.Turn;
				} else if (_forward != null) {
					_turn = _forward.Turn;
				}
			}
		}
	}

	/// <summary>
	/// Asks wp again until it returns null or a non-negative SpeedLimit, giving up after 100 tries.
	/// </summary>
	TrafficWaypoint GetNextWaypoint(TrafficWaypoint wp) {
		int ctr = 0;
		TrafficWaypoint tmp;
		do {
			tmp = wp.GetNextWaypoint();
			ctr++;
			if (ctr > 100) {
				break;
			}
		} while (tmp != null && tmp.SpeedLimit < 0);
		return tmp;
	}
	
	void UpdateNextWaypoint(TrafficWaypoint temp) {
		_next.RemovePriorityVehicle(this);
		
		temp.AddPriorityVehicle(this);
		_next = temp;
		
		TravelDistance += _totalDistance;
		_totalDistance = (_next.transform.position - _transf.position).magnitude;
		
		if (_forward != null) {
			// Nearing a slower _forward within 8 m blends by squared distance: limits 30 and 50 at
			// 4 m give 35.
			if(_forward.SpeedLimit < _next.SpeedLimit) {
				float fwddst = (_forward.transform.position - _transf.position).sqrMagnitude;
				if (fwddst < 8 * 8) {
					_speedLimit = Mathf.Lerp(_forward.SpeedLimit, _next.SpeedLimit, fwddst / (8.0f * 8.0f));
				} else {
					_speedLimit = _next.SpeedLimit;
				}
			} else {
				_speedLimit = _next.SpeedLimit;
			}
		} else {
			_speedLimit = _next.SpeedLimit;
		}
	}

	void OnDestroy() {
		if (_next != null) {
			_next.RemovePriorityVehicle(this);
		}
		if (_forward != null) {
			_forward.RemovePriorityVehicle(this);
		}
	}

	// Get dependant status
	bool Depends(TrafficLogic other) {
		if (_next == null) return false;

		// True when other is registered on a priority waypoint ahead of this car, so this car
		// waits on it.
		for (int i = 0; i < _next.AdditionalPriorities.Length; i++) {
			TrafficWaypoint _ad = _next.AdditionalPriorities[i];
			for (int j = 0; j < _ad.GetPriorityVehicleCount(); j++) {
				if (_ad.Vehicles[j] == other) {
					return true;
				}
			}
		}

		if (_forward == null || _forward.AdditionalPriorities.Length == 0) return false;

		for (int i = 0; i < _forward.AdditionalPriorities.Length; i++) {
			TrafficWaypoint _ad = _forward.AdditionalPriorities[i];
			for (int j = 0; j < _ad.GetPriorityVehicleCount(); j++) {
				if (_ad.Vehicles[j] == other) {
					return true;
				}
			}
		}

		return false;
	}

    /// <summary>
    /// Records only sources playing now, so Resume restarts exactly those.
    /// </summary>
    public void Suspend() {
        AudioSource [] _sources = GetComponentsInChildren<AudioSource>();

        foreach (AudioSource _source in _sources) {
            if (_source.isPlaying) {
                _audioState.Add(_source);
                _source.enabled = false;
            }
        }

        foreach (GameObject g in Suspendables) {
            g.SetActive(false);
        }

        _body.isKinematic = true;

        enabled = false;
    }

    public void Resume() {
        foreach (AudioSource _source in _audioState) {
            _source.enabled = true;
        }
        _audioState.Clear();

        foreach (GameObject g in Suspendables) {
            g.SetActive(true);
        }
        enabled = true;

        _body.isKinematic = false;
    }


	/// <summary>
	/// Drops both waypoints and registrations, so FixedUpdate idles until Next is set.
	/// </summary>
	public void Reset() {
		if (_next != null) {
			_next.RemovePriorityVehicle(this);
			_next = null;
		}
		if (_forward != null) {
			_forward.RemovePriorityVehicle(this);
			_forward = null;
		}
		_malfwpcount = 0;
		_malfunction = false;
		_nextRayCheckTime = Time.time + 10f;
	}

	public bool IsDepending(Transform transf) {
		return (_next != null && SSTools.IsParentTransform(_next.Transf, transf)) || (_forward != null && SSTools.IsParentTransform(_forward.Transf, transf));
	}

}
