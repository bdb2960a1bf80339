/*
 * Holds widget and object arrays set in the inspector, which other scripts read.
 */
using UnityEngine;

public class WidgetHelper : MonoBehaviour {
    public GameObject[] Objects;
    
    public UIWidget[] Widgets;
    
    public object Tag;
}
