/*
 * Holds inspector references to a destination template object and the IWManager; it has no
 * behaviour of its own.
 */
using UnityEngine;

public class IWTools : MonoBehaviour
{
    public GameObject DestinationTemplate;
    public IWManager Manager;
}
