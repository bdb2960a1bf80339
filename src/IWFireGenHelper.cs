/*
 * Component carrying one public integer, StartNumber, with no behaviour.
 */
using UnityEngine;

public class IWFireGenHelper : MonoBehaviour {

    public int StartNumber;

}
