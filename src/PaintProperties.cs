/*
 * Holds one paint choice and maps its Owned flag onto the local player's item list by ID. ID 0
 * always counts as owned, and the setter adds or removes only positive IDs.
 */
using UnityEngine;

public class PaintProperties : MonoBehaviour
{
	public string Name;
	public string IAPId;
	public int Price;
	public Material Mat;
	public int ID = -1;

	LocalPlayer _local;

	public int UnlockValue{
		get{ 
			return 0;
		}
	}

	public bool Owned{
		get {
			if (_local == null) {
				_local = LocalPlayer.Instance ();
			}
			return ID == 0 || _local.IsItem (ID);
		}
		set{
			if (_local == null) {
				_local = LocalPlayer.Instance ();
			}

			if (ID > 0) {
				if (value) {
					_local.AddItem (ID);
				} else {
					_local.RemoveItem (ID);
				}
			}
		}
	}
}
