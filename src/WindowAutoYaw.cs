using UnityEngine;

/// <summary>
/// This script makes the UI element, such as a window, rotate around.
/// </summary>

[AddComponentMenu("NGUI/Examples/Window Auto-Yaw")]
public class WindowAutoYaw : MonoBehaviour
{
	public int updateOrder = 0;

	/// <summary>
	/// Camera used to draw the object.
	/// </summary>

	public Camera uiCamera;

	/// <summary>
	/// How much to yaw the window when it's halfway offscreen.
	/// </summary>

	public float yawAmount = 20f;

	Transform mTrans;

	void OnDisable ()
	{
		// Resets the tilt so a disabled window is not left rotated.
		mTrans.localRotation = Quaternion.identity;
	}

	void OnEnable ()
	{
		// Falls back to the camera that renders this object's layer when none is assigned.
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		mTrans = transform;
	}

	void Update ()
	{
		if (uiCamera != null)
		{
			Vector3 pos = uiCamera.WorldToViewportPoint(mTrans.position);
			// Viewport x from 0 to 1 becomes -1 to 1, so the yaw runs from -yawAmount at the left
			// edge to +yawAmount at the right. For example, x = 0.75 with 20 gives 10 degrees.
			mTrans.localRotation = Quaternion.Euler(0f, (pos.x * 2f - 1f) * yawAmount, 0f);
		}
	}
}
