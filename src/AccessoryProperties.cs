/*
 * Describes one purchasable accessory and keeps its owned flag in the LocalPlayer item list, which
 * is fetched on first use.
 */
using UnityEngine;

public class AccessoryProperties : MonoBehaviour {

	public int				ID = -1;
	public AccessoryType	Type;
	public string			Name;
	public string           IAPId;
	public int				Price;

    /// <summary>
    /// Fixed at 0, so the unlock tests and the unlock sort in AccessorySheet never tell items
    /// apart.
    /// </summary>
    public int              UnlockValue { get { return 0; } }


	public bool Owned
	{
		get { 
            if (_local == null)
            {
                _local = LocalPlayer.Instance();
            }
			// ID 0 always reads as owned, whatever the item list holds.
			return (ID == 0 || _local.IsItem(ID));
		}
		set { 
            if (_local == null)
            {
                _local = LocalPlayer.Instance();
            }    
            // Only IDs above 0 are written, so ID 0 and the unset -1 are never added or removed.
            if (ID > 0)
			{
				if(value)
				{
					_local.AddItem(ID);
				}
				else
				{
					_local.RemoveItem(ID);
				}
			}
		}
	}

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }
    
    private LocalPlayer _local;
}
