/*
 * A camera path point subclass that carries one public tilt value, defaulting to 60.
 */
using UnityEngine;

public class CameraPathTilt : CameraPathPoint
{
	public float tilt = 60.0f;
}
