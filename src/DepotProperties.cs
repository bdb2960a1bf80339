/*
 * Holds the data for one depot part: its server ID, the child objects it reveals, its modifiers,
 * price, unlock threshold, required part, sprite and IAP id. Owned reads and writes ownership
 * through the LocalPlayer instance.
 */
using UnityEngine;

public class DepotProperties : MonoBehaviour {

	public string Name;
	public int ID = -1;		// ID set (save) by server
	public string[] ObjectName;
	public float BurnModifier;
	public float CapacityModifier;
	public int Price;
	public int UnlockValue;

	// Depends On (L bracket/scaffold)
	public DepotProperties DependsOn;
	
	public string SpriteName;
	public string IAPId;
	
	// ---------------------------------
	// Properties (helper) -------------
	public bool Owned
	{
		get
		{
			if(_local == null) _local = LocalPlayer.Instance();
			// ID 0 always counts as owned. Any other ID asks the local player's item list.
			return (ID == 0) || (_local.IsItem(ID));
		}
		set
		{
			if(_local == null) _local = LocalPlayer.Instance();
			// Only positive IDs change the player's items, so setting Owned on 0 or the default -1
			// does nothing.
			if(ID > 0)
			{
				if(value)
					_local.AddItem(ID);
				else
					_local.RemoveItem(ID);
			}
		}
	}
	
	private LocalPlayer _local;
}
