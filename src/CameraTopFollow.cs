/*
 * Raises the camera's local position and shifts it along z in proportion to a drivetrain's speed,
 * averaged over ten frames. Reset must run first to find the Drivetrain in the parents and capture
 * the base position; until then LateUpdate does nothing.
 */
using UnityEngine;

public class CameraTopFollow : MonoBehaviour
{
	public float MaxSpeed = 10.0f;
	public float FOV = 60;
	public float MoveAmount, ZoomAmount;
	
	Transform _target;
	Drivetrain _drivetrain;
	Vector3 _pos;
	Transform _transf;
	int _idx;
	/// <summary>
	/// A ring buffer of ten speed ratios, read as a moving average.
	/// </summary>
	float[] _smooth = new float[10];

	void Awake()
	{
		_transf = transform;
	}

	public void Reset()
	{
	    _drivetrain = GetComponentInParent<Drivetrain>();
	    if( _drivetrain != null )
	    {
	        _target = _drivetrain.transform;

	        _pos = _transf.localPosition;
	    }

		this.GetComponent<Camera>().fieldOfView = FOV;
	} 

	void LateUpdate()
	{
		if( _drivetrain != null )
		{
            _idx = ( _idx + 1 ) % _smooth.Length;
			// Lerp clamps t to the range 0 to 1, so speeds beyond MaxSpeed add no further offset.
			_smooth[ _idx ] = Mathf.Lerp( 0.0f, 1.0f, _drivetrain.velo / MaxSpeed );
			
			float avg = 0;
			foreach( float x in _smooth ) avg += x;
			avg = avg / _smooth.Length;
			
			Vector3 cp = _pos;
			cp.y += ZoomAmount * avg;
			cp.z += MoveAmount * avg;			
	        _transf.localPosition = cp;
		}
	}
}
