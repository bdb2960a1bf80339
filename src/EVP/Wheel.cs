using UnityEngine;

namespace EVP
{
    /// <summary>
    /// Serializable so Unity shows and saves these settings inline on the owning component.
    /// </summary>
    [System.Serializable]
    public class Wheel
    {
        public WheelCollider wheelCollider;                             // Physics-based wheel collider.
        public Transform wheelTransform;                                // Transform that contains the wheel's mesh.
        public Transform caliperTransform;                              // Transform that contains the wheel's caliper.
        public bool steer;                                              // Whether this wheel applies steering torque.
        public bool drive;                                              // Whether this wheel applies motor torque.
        public bool handbrake;                                          // Whether this wheel applies handbrake torque.
        public bool brake = true;                                       // Whether this wheel applies braking torque.
    }

    /// <summary>
    /// Plain per-wheel state; it is not serializable, so its values are not saved with the scene.
    /// </summary>
    public class WheelAudioData
    {
        public float lastDownforce;
        public float lastWheelBumpTime;
    }
}
