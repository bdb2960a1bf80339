// Stand-in for the vehicle physics package: the base car script that reads the driver's input and moves the body.
using UnityEngine;

public abstract class CarController : MonoBehaviour
{
	public float throttle;
	public float steerInput;
	public float maxSteerAngle = 35f;
	public float brakeDeceleration = 8f;
	public float handbrakeDeceleration = 5f;
	public float rollingDeceleration = 0.15f;
	public float maxLateralAcceleration = 8f;

	protected Drivetrain drivetrain;

	private Rigidbody _body;
	private Axles _axleSet;
	private Transform _carTransf;
	private float _brakeInput;
	private float _handbrakeInput;
	private float _wheelbase = 3f;

	protected virtual void Awake()
	{
		_carTransf = transform;
		drivetrain = GetComponent<Drivetrain>();
		_body = GetComponent<Rigidbody>();
		_axleSet = GetComponent<Axles>();
	}

	protected virtual void Start()
	{
		if (_axleSet != null && _axleSet.frontAxle != null && _axleSet.rearAxle != null
			&& _axleSet.frontAxle.wheels.Length > 0 && _axleSet.rearAxle.wheels.Length > 0)
		{
			float front = _carTransf.InverseTransformPoint(_axleSet.frontAxle.wheels[0].transform.position).z;
			float rear = _carTransf.InverseTransformPoint(_axleSet.rearAxle.wheels[0].transform.position).z;
			if (front - rear > 0.5f)
				_wheelbase = front - rear;
		}
	}

	protected virtual void Update()
	{
		float clutch;
		bool startEngine;
		int targetGear;
		GetInput(out throttle, out _brakeInput, out steerInput, out _handbrakeInput, out clutch, out startEngine, out targetGear);
		if (drivetrain != null && targetGear != drivetrain.gear)
			drivetrain.Shift(targetGear);
	}

	protected virtual void FixedUpdate()
	{
		if (_body == null || drivetrain == null || _body.isKinematic)
			return;

		float dt = Time.fixedDeltaTime;
		Vector3 v = _body.velocity;
		Vector3 flat = new Vector3(v.x, 0, v.z);

		// Sideways speed dies out by the wheels' grip; the game's grip settings lower it at speed.
		float grip = 1f;
		Wheel[] wheels = _axleSet != null ? _axleSet.allWheels : new Wheel[0];
		if (wheels.Length > 0)
		{
			float loss = 0;
			foreach (Wheel w in wheels)
				loss += w.gripSlip * w.gripVelo * 10f;
			grip = 1f - Mathf.Clamp01(loss / wheels.Length);
		}

		Vector3 fwd = Steer(_carTransf, flat, steerInput, maxSteerAngle, _wheelbase, maxLateralAcceleration * grip, dt);
		Vector3 right = new Vector3(fwd.z, 0, -fwd.x);
		float speed = Vector3.Dot(flat, fwd);
		float lateral = Vector3.Dot(flat, right);

		// With auto-reverse the pedals swap in reverse, and holding the brake at a standstill changes direction.
		float accel = throttle;
		float brake = _brakeInput;
		if (drivetrain.automatic && drivetrain.autoReverse)
		{
			bool reverse = drivetrain.gear == drivetrain.firstReverse;
			if (reverse)
			{
				accel = _brakeInput;
				brake = throttle;
			}
			if (Mathf.Abs(speed) < 0.5f && accel == 0 && brake > 0.1f)
				drivetrain.Shift(reverse ? drivetrain.first : drivetrain.firstReverse);
		}

		drivetrain.velo = flat.magnitude;
		speed += drivetrain.CalcDriveForce(speed, accel, dt) / Mathf.Max(_body.mass, 1f) * dt;
		float decel = Mathf.Clamp01(brake) * brakeDeceleration + Mathf.Clamp01(_handbrakeInput) * handbrakeDeceleration + rollingDeceleration;
		speed = Mathf.MoveTowards(speed, 0, decel * dt);

		foreach (Wheel w in wheels)
			w.lateralSlip = lateral / Mathf.Max(flat.magnitude, 1f);
		lateral *= 1f - grip;

		_body.velocity = fwd * speed + right * lateral + Vector3.up * v.y;
	}

	/// <summary>
	/// Bicycle model: turns t by the yaw rate that the forward speed and the front wheels' angle give, up to what
	/// maxLateralAcceleration holds; returns the new forward direction flattened.
	/// </summary>
	internal static Vector3 Steer(Transform t, Vector3 flat, float steerInput, float maxSteerAngle, float wheelbase,
		float maxLateralAcceleration, float dt)
	{
		float speed = Vector3.Dot(flat, t.forward);
		float steerAngle = Mathf.Clamp(steerInput, -1f, 1f) * maxSteerAngle * Mathf.Deg2Rad;
		float maxYawRate = maxLateralAcceleration / Mathf.Max(Mathf.Abs(speed), 1f);
		float yawRate = Mathf.Clamp(speed * Mathf.Tan(steerAngle) / wheelbase, -maxYawRate, maxYawRate);
		t.rotation = Quaternion.AngleAxis(yawRate * Mathf.Rad2Deg * dt, Vector3.up) * t.rotation;

		Vector3 fwd = t.forward;
		fwd.y = 0;
		return fwd.normalized;
	}

	protected abstract void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput,
		out float clutchInput, out bool startEngineInput, out int targetGear);
}
