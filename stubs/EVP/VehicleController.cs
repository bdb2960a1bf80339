// Stand-in for the second vehicle physics package: the traffic cars' controller, moving the body from its input fields.
using UnityEngine;

namespace EVP
{
	public class VehicleController : MonoBehaviour
	{
		public Wheel[] wheels = new Wheel[0];
		public float maxSteerAngle = 35f;
		public float maxSpeedForward = 27.8f;
		public float maxSpeedReverse = 8f;
		public float maxAcceleration = 3f;
		public float maxDeceleration = 8f;
		public float rollingDeceleration = 0.15f;
		public float maxLateralAcceleration = 8f;

		public float steerInput;
		public float throttleInput;
		public float brakeInput;
		public float handbrakeInput;

		private Rigidbody _body;
		private float _wheelbase;

		// Set up on first use: subclasses declare their own Awake.
		private void Setup()
		{
			_body = GetComponent<Rigidbody>();
			float front = 0, rear = 0;
			int nf = 0, nr = 0;
			foreach (Wheel w in wheels)
			{
				if (w.wheelCollider == null)
					continue;
				float z = transform.InverseTransformPoint(w.wheelCollider.transform.position).z;
				if (w.steer)
				{
					front += z;
					nf++;
				}
				else
				{
					rear += z;
					nr++;
				}
			}
			_wheelbase = (nf > 0 && nr > 0) ? front / nf - rear / nr : 0;
			if (_wheelbase < 0.5f)
				_wheelbase = 2.6f;
		}

		protected virtual void FixedUpdate()
		{
			if (_body == null)
				Setup();
			if (_body == null || _body.isKinematic)
				return;

			float dt = Time.fixedDeltaTime;
			Transform t = transform;
			Vector3 v = _body.velocity;
			Vector3 flat = new Vector3(v.x, 0, v.z);

			float speed = Vector3.Dot(flat, t.forward);
			float steer = Mathf.Clamp(steerInput, -1f, 1f) * maxSteerAngle * Mathf.Deg2Rad;
			float maxYawRate = maxLateralAcceleration / Mathf.Max(Mathf.Abs(speed), 1f);
			float yawRate = Mathf.Clamp(speed * Mathf.Tan(steer) / _wheelbase, -maxYawRate, maxYawRate);
			t.rotation = Quaternion.AngleAxis(yawRate * Mathf.Rad2Deg * dt, Vector3.up) * t.rotation;

			Vector3 fwd = t.forward;
			fwd.y = 0;
			fwd = fwd.normalized;
			speed = Vector3.Dot(flat, fwd);
			float throttle = Mathf.Clamp(throttleInput, -1f, 1f);
			if ((throttle > 0 && speed < maxSpeedForward) || (throttle < 0 && speed > -maxSpeedReverse))
				speed += throttle * maxAcceleration * dt;
			float decel = Mathf.Clamp01(brakeInput) * maxDeceleration + Mathf.Clamp01(handbrakeInput) * maxDeceleration * 0.5f + rollingDeceleration;
			speed = Mathf.MoveTowards(speed, 0, decel * dt);

			_body.velocity = fwd * speed + Vector3.up * v.y;
		}
	}
}
