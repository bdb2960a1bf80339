/*
 * At start, scales the object to zero when activeInVisionC is false, hiding it without
 * deactivating it. The editor context menu entry "t" moves the RectTransform to pos.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VisionTrigger : MonoBehaviour
{
    public Vector3 pos;
    public bool activeInVisionA = true;
    public bool activeInVisionB = true;
    public bool activeInVisionC = true;
    public bool affectPos = true;


    // Start is called before the first frame update
    IEnumerator Start()
    {
        // The scale is multiplied, so true keeps the scale set in the scene.
        transform.localScale *= (activeInVisionC) ? 1 : 0;
        yield return null;
    }

    [ContextMenu("t")]
    void T()
    {
        GetComponent<RectTransform>().anchoredPosition = pos;
    }
}
