/*
 * Finds the IWDepot component on this object or a parent at start.
 */
using UnityEngine;

public class DepotDoorHelper : MonoBehaviour {

	private IWDepot _depot;
	
	// Use this for initialization
	void Start () {
		_depot = GetComponentInParent<IWDepot>();	
	}
	
	void OnDoorClosed()
	{
	
	}
	
	void OnDoorOpen()
	{
	
	}
}
