// Stand-in for the Unity engine: the CharacterController and WheelCollider collider kinds.
namespace UnityEngine
{
	public class CharacterController : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public Vector3 velocity { get; private set; }
		public bool isGrounded => true;

		// Moves along the ground at speed (per second) for this frame; the ground is taken as flat, so there is no fall.
		public bool SimpleMove(Vector3 speed)
		{
			velocity = new Vector3(speed.x, 0f, speed.z);
			transform.position += velocity * Time.deltaTime;
			return isGrounded;
		}

		internal override Bounds WorldBounds() => BoxBounds(center, new Vector3(2f * radius, Mathf.Max(height, 2f * radius), 2f * radius));
	}

	public class WheelCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds WorldBounds() => BoxBounds(center, Vector3.one * (2f * radius));
	}
}
