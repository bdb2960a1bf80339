using UnityEngine;

// Sample script showing how easy it is to implement a standard drag & drop operation.
[AddComponentMenu("NGUI/Examples/Drag and Drop Surface (Example)")]
public class ExampleDragDropSurface : MonoBehaviour
{
    /// <summary>
    /// When true, placed clones stand along the surface normal.
    /// </summary>
    public bool rotatePlacedObject = false;
}
