using UnityEngine;

/// <summary>
/// The vehicles and items a purchase grants; the shop shows the purchase as owned once any of them
/// is owned.
/// </summary>
public class IAPData : MonoBehaviour
{
	public int[] Vehicles;
	public int[] Items;
}
