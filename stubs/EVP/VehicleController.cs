// Stand-in for the second vehicle physics package: the traffic cars' controller, moving the body from its input fields.
using UnityEngine;

namespace EVP
{
	public class VehicleController : MonoBehaviour
	{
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

		private const float Wheelbase = 2.6f;

		private Rigidbody _body;

		protected virtual void FixedUpdate()
		{
			// Fetched on first use: subclasses declare their own Awake.
			if (_body == null)
				_body = GetComponent<Rigidbody>();
			if (_body == null || _body.isKinematic)
				return;

			float dt = Time.fixedDeltaTime;
			Vector3 v = _body.velocity;
			Vector3 flat = new Vector3(v.x, 0, v.z);

			Vector3 fwd = CarController.Steer(transform, flat, steerInput, maxSteerAngle, Wheelbase, maxLateralAcceleration, dt);
			float speed = Vector3.Dot(flat, fwd);
			float throttle = Mathf.Clamp(throttleInput, -1f, 1f);
			if ((throttle > 0 && speed < maxSpeedForward) || (throttle < 0 && speed > -maxSpeedReverse))
				speed += throttle * maxAcceleration * dt;
			float decel = Mathf.Clamp01(brakeInput) * maxDeceleration + Mathf.Clamp01(handbrakeInput) * maxDeceleration * 0.5f + rollingDeceleration;
			speed = Mathf.MoveTowards(speed, 0, decel * dt);

			// The body's velocity is set directly from a speed along the heading, with no wheels
			// or tire forces, unlike the real package, which simulates its wheels.
			_body.velocity = fwd * speed + Vector3.up * v.y;
		}
	}
}
