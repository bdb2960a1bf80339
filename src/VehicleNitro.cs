/*
 * Pushes the rigidbody forward along its own axis while its speed is below maxVelocity. In Impulse
 * mode each key press, read in Update, adds one velocity change. In Acceleration mode the push is
 * applied every physics step in FixedUpdate for as long as the key is held.
 */
using UnityEngine;

public class VehicleNitro : MonoBehaviour
{
	public enum Mode {Acceleration, Impulse};
	public Mode mode;


	private Rigidbody m_rigidbody;
	public float value = 10f;
	public float maxVelocity = 50f;
	public KeyCode key = KeyCode.N;

	void OnEnable()
	{
		this.m_rigidbody = base.GetComponent<Rigidbody>();
	}
	
	void Update ()
	{
		if((this.mode == Mode.Impulse) && Input.GetKeyDown(this.key))
		{
			if(this.m_rigidbody.velocity.magnitude < this.maxVelocity)
				this.m_rigidbody.AddRelativeForce(Vector3.forward * value, ForceMode.VelocityChange);
		}
	}
	
	void FixedUpdate ()
	{
		if((this.mode == Mode.Acceleration) && Input.GetKey(this.key))
		{
			if(this.m_rigidbody.velocity.magnitude < this.maxVelocity)
				this.m_rigidbody.AddRelativeForce(Vector3.forward * value, ForceMode.Acceleration);
		}
	}
}
