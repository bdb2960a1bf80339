using UnityEngine;

/// <summary>
/// Marks the root of a depot building; DepotDoorHelper finds it among its parents.
/// </summary>
public class IWDepot : MonoBehaviour
{
}
