/*
 * Renders the mirror's child camera by hand, once every UpdateRate frames, but only while this
 * object's renderer is visible and the local player has mirrors enabled. Turning mirrors off
 * deactivates the whole object. Each time the mirror becomes visible its schedule is reset, so
 * rendering restarts from the next frame whose count is divisible by CameraStartSeed.
 */
using UnityEngine;

public class VehicleMirror : MonoBehaviour
{
	private bool _initialized;
	private int _nextFrame;
	private bool _visible;

	private Camera _camera;
	private Transform _transf;
	public int UpdateRate = 1;
	public int CameraStartSeed = 1;

	void Start()
	{
		_camera = GetComponentInChildren<Camera>();
		// The camera is disabled so that it draws only through the explicit Render call in Update.
		_camera.enabled = false;
		_transf = transform;
	}

	void Update ()
	{
		if (!_visible)
			return;

		if(!LocalPlayer.Instance().IsMirrors())
		{
			gameObject.SetActive(false);
			return;
		}

		// For example, with CameraStartSeed 3 and UpdateRate 2, a mirror that becomes visible at
		// frame 10 starts at frame 12 and then renders at frames 14, 16 and so on.
		if (!_initialized && Time.frameCount % CameraStartSeed == 0)
		{
			_initialized = true;
			_nextFrame = Time.frameCount + UpdateRate;
		}

		if (Time.frameCount == _nextFrame)
		{
			float a = Vector3.Angle(_transf.up, Camera.main.transform.forward);
			// The camera renders only when the mirror's up axis and the main camera's forward
			// direction are more than 110 degrees apart.
			if (a > 110f)
				_camera.Render();
			
			// The next frame is scheduled whether or not the angle test passed, so the check
			// repeats every UpdateRate frames.
			_nextFrame = Time.frameCount + UpdateRate;
		}
	}

	void OnBecameVisible()
	{
		_visible = true;
		_initialized = false;
	}

	void OnBecameInvisible()
	{
		_visible = false;
	}
}
