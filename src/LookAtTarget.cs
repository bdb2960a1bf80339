using UnityEngine;

/// <summary>
/// This is a helper class that will rotate the widget in such a way that its forward (+Z) axis will be pointing at the specified target.
/// Attach this script to the widget you want to look at the target, and set the target game object.
/// </summary>

[AddComponentMenu( "NGUI/Examples/Look At Target" )]
public class LookAtTarget : MonoBehaviour {
    public int level = 0;

    /// <summary>
    /// Target object to look at.
    /// </summary>

    public Transform target;

    /// <summary>
    /// How quickly the widget will rotate.
    /// </summary>

    public float speed = 8f;

    Transform mTrans;

    /// <summary>
    /// Caches the transform once so LateUpdate does not look it up every frame.
    /// </summary>
    void Start() {
        mTrans = transform;
    }

    /// <summary>
    /// Runs in LateUpdate so it uses the target's position after this frame's Update moves.
    /// </summary>
    void LateUpdate() {
        if( target != null ) {
            Vector3 dir = target.position - mTrans.position;
            float mag = dir.magnitude;

            // Skips near-zero distances, since LookRotation needs a non-zero direction.
            if( mag > 0.001f ) {
                Quaternion rot =  Quaternion.LookRotation(dir);
                // This is doing the math work to lazily slerp from the current rotation towards the look-at.
                mTrans.rotation = Quaternion.Slerp( mTrans.rotation, rot, Mathf.Clamp01( speed * Time.deltaTime ) );
            }
        }
    }
}
