using UnityEngine;

public class FollowHeading : MonoBehaviour {
	[Range(-180.0f, 180.0f)]
	public float heading;
	private EVP.VehicleController m_vehicle;
	
	void OnEnable(){
		m_vehicle = GetComponent<EVP.VehicleController>();
	}
	
	void FixedUpdate(){
		// Get the amount of steering needed to aim the car towards the target.
		float steer_angle = Mathf.DeltaAngle(transform.eulerAngles.y, heading);
		
		// Steer the car based on this steer angle.
		float steer = Mathf.Clamp(steer_angle / m_vehicle.maxSteerAngle, -1f, 1f);
		// Adds rather than assigns, so this steer stacks with any other steerInput set this step.
		m_vehicle.steerInput += steer;
	}
}
