using UnityEngine;

/// <summary>
/// Attaching this script to an object will make it pan it in response to mouse movement.
/// IMPORTANT: This script will only work in RealTime (it will ignore pausing). The reason it's done this way
/// is because the curve used may want to bring the object back to its initial rotation, and time.deltaTime is
/// often 0 when the game is paused.
/// </summary>

[AddComponentMenu("NGUI/Examples/Pan With Mouse")]
public class PanWithMouse : MonoBehaviour
{
	Transform mTrans;
	Quaternion mStart;
	Vector2 mRot = Vector2.zero;
	public Vector2 degrees = new Vector2(5f, 3f);
	public float range = 1f;

	void Start ()  { mTrans = transform; mStart = mTrans.localRotation; }

	void Update ()
	{
		float delta = RealTime.deltaTime;

		Vector3 pos = UICamera.lastEventPosition;

		float halfWidth = Screen.width  * 0.5f;
		float halfHeight = Screen.height * 0.5f;

		// Kept at 0.1 or above so the division below cannot blow up.
		if (range < 0.1f) range = 0.1f;

		// Pointer offset from the screen centre, from -1 to 1; a range of 0.5 reaches full tilt
		// halfway to the edge.
		float scaleX = Mathf.Clamp((pos.x - halfWidth) / halfWidth / range, -1f, 1f);
		float scaleY = Mathf.Clamp((pos.y - halfHeight) / halfHeight / range, -1f, 1f);

		// Uses real time, so easing still runs while the game is paused; the factor 5 means
		// roughly 1/5 s to catch up.
		mRot = Vector2.Lerp(mRot, new Vector2(scaleX, scaleY), delta * 5f);
		mTrans.localRotation = mStart * Quaternion.Euler(-mRot.y * degrees.y, mRot.x * degrees.x, 0f);
	}
}
