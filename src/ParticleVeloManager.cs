/*
 * Scales a particle system by how fast its object moves. Each physics step it divides the squared
 * distance moved by deltaTime, averages that with the last value, and lerps gravity, lifetime and
 * emission. A smoothed speed of 5 or more gives the far ends: 1.5 gravity, 1 s lifetime, 300 per
 * second.
 */
using UnityEngine;

public class ParticleVeloManager : MonoBehaviour
{
	Vector3 _pos;
	Transform _transf;
	ParticleSystem _ps;
	float _prevSpd = 0f;
	
	// Use this for initialization
	void Start () {
		_transf = transform;
		_ps = GetComponent<ParticleSystem> ();
		_pos = _transf.position;
	}
	
	void FixedUpdate () {
		if (Time.deltaTime == 0) {
			return;
		}

		float spd = (_pos - _transf.position).sqrMagnitude / Time.deltaTime;
		spd += _prevSpd;
		spd /= 2;
		_prevSpd = spd;
		_pos = _transf.position;

		_ps.gravityModifier = Mathf.Lerp (0.2f, 1.5f, spd / 5);
		_ps.startLifetime = Mathf.Lerp (3.0f, 1f, spd / 5);
		_ps.emissionRate = Mathf.Lerp (100f, 300f, spd / 5);
	}
}
