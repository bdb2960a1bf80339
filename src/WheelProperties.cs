/*
 * Inspector data for one wheel set. Ownership is read from and written to the player's item list,
 * and the player instance is fetched lazily on first use.
 */
using UnityEngine;

public class WheelProperties : MonoBehaviour {
    private LocalPlayer _local;

    // Inspector properties
    public string Name;
    public string IAPId;
    public int Price;
    public int ID = -1;
    public Mesh FrontMesh;
    public Mesh RearMesh;
    public Material SecondMaterial;

    // Public properties
    public int UnlockValue {
        get {
            return 0;
        }
    }

    public bool Owned {
        get {
            if (_local == null) { _local = LocalPlayer.Instance(); }
            // ID 0 always counts as owned, and the setter ignores IDs of 0 or below, so that wheel
            // can never be removed and the default ID of -1 is never added.
            return (ID == 0 || _local.IsItem(ID));
        }

        set {
            if (_local == null) { _local = LocalPlayer.Instance(); }

            if (ID > 0) {
                if (value) {
                    _local.AddItem(ID);
                }
                else {
                    _local.RemoveItem(ID);
                }
            }
        }
    }
}
