// Stand-in for the third-party camera path animator: one point of a path, placed by its transform.
using UnityEngine;

public class CameraPathPoint : MonoBehaviour
{
}
