/*
 * Describes one pump upgrade and keeps its ownership in the local player's item list. That player
 * is fetched once, on first use.
 */
using UnityEngine;

public class PumpProperties : MonoBehaviour
{
	public string Name;
	public string IAPId;
	public float LPS;
	public int Price;
	public string SpriteName;
	public PumpProperties DependsOn;
	
	private LocalPlayer _local;

	[HideInInspector]
	public int ID = -1;

	public int UnlockValue {
		get {
			return 0;
		}
	}

	public bool Owned {
		get {
			if (_local == null) {
				_local = LocalPlayer.Instance();
			}
			
			// ID 0 always counts as owned, and the setter changes ownership only for IDs above 0.
			return (ID == 0 || _local.IsItem( ID ));
		}
		
		set
		{
			if (_local == null) {
				_local = LocalPlayer.Instance();
			}
			
			if (ID > 0) {
				if (value) {
					_local.AddItem( ID );
				}
				else {
					_local.RemoveItem( ID );
				}
			}
		}
	}
}
