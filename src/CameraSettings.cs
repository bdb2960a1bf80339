/*
 * A component that holds one public height ratio, which defaults to 0.5.
 */
using UnityEngine;

public class CameraSettings : MonoBehaviour
{
	public float HeightRatio = 0.5f;
}
