/*
 * Applies quadratic air drag each physics step, 0.5 · Cx · Area · airDensity · speed², as a force
 * opposite the rigidbody's velocity.
 */
using UnityEngine;

public class AerodynamicResistance : MonoBehaviour {

	public float dragForce;
	public float Cx = 0.3f;
	public float Area = 1.858f;
	
	private Rigidbody body;
	private CarDynamics cardynamics;
	
	// Use this for initialization
	void Start () {
		body = GetComponent<Rigidbody> ();
		cardynamics = GetComponent<CarDynamics>();
	}
	
	
	void FixedUpdate () { 
		// Below a speed of about 0.032 (the square root of 0.001), drag is zeroed.
		if(body.velocity.sqrMagnitude <= 0.001f){
			dragForce = 0f;
		}else{
			
			float sqrSpeed = body.velocity.sqrMagnitude;
			// With the defaults, air density 1.2 and speed 20: 0.5 · 0.3 · 1.858 · 1.2 · 400 ≈
			// 133.8.
			dragForce = 0.5f * Cx * Area * cardynamics.airDensity * sqrSpeed;
			
			
		}

		body.AddForce(-dragForce * body.velocity.normalized);
	}
}
