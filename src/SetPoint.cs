using UnityEngine;

/// <summary>
/// Reports the named game point to the SDK when the object starts.
/// </summary>
public class SetPoint : MonoBehaviour
{
    public string pointName;
    // Start is called before the first frame update
    void Start()
    {
        UnityCallSDK.U3dCallSDKGameProgress(pointName, null, null, null, null);
    }
}
