/*
 * When a dragged item is released over an object carrying ExampleDragDropSurface, a copy of the
 * prefab is placed on that surface at the last UI-camera hit point and the dragged item is
 * destroyed. A release anywhere else falls through to the base drag behaviour.
 */
using UnityEngine;

// Sample script showing how easy it is to implement a standard drag & drop operation.
[AddComponentMenu("NGUI/Examples/Drag and Drop Item (Example)")]
public class ExampleDragDropItem : UIDragDropItem
{
    public GameObject prefab;    

    protected override void OnDragDropRelease (GameObject surface)
    {
        if (surface != null)
        {
			ExampleDragDropSurface drop = surface.GetComponent<ExampleDragDropSurface>();

            if (drop != null)
            {
                GameObject clone = NGUITools.AddChild(drop.gameObject, prefab);
                clone.transform.localScale = drop.transform.localScale;   
                
                Transform t = clone.transform;
                t.position = UICamera.lastWorldPosition;
                if (drop.rotatePlacedObject)
                {
                    // LookRotation points the forward axis along the surface normal. The extra
                    // 90-degree turn about X maps local up onto forward, so the clone's up axis
                    // ends up along the normal.
                    t.rotation = Quaternion.LookRotation(UICamera.lastHit.normal) * Quaternion.Euler(90f, 0f, 0f);
                }

                NGUITools.Destroy(gameObject);
                // Returning here skips the base release handling, because the dragged item has
                // already been destroyed.
                return;
            }
        }
        base.OnDragDropRelease(surface);
    }    
}
