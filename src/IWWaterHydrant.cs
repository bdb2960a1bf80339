/*
 * Tells the IWGameManager when a player vehicle enters or leaves the hydrant trigger. A counter
 * ensures only the first entry and the last exit send a notice, even when the vehicle has several
 * colliders. Disabling resets the counter without sending a leave notice.
 */
using UnityEngine;

public class IWWaterHydrant : IWAsset
{
    private int _counter;

    void OnTriggerEnter(Collider other)
    {
        VehicleInputManager vim = other.attachedRigidbody.GetComponent<VehicleInputManager>();
        if (vim)
        {
            if (_counter == 0)
            {
                (GameManager.Instance() as IWGameManager).OnWaterHydrant(true);
            }
            _counter++;
        }
    }


    void OnTriggerExit(Collider other)
    {
        VehicleInputManager vim = other.attachedRigidbody.GetComponent<VehicleInputManager>();
        if (vim)
        {
            _counter--;
            if (_counter == 0)
            {
                (GameManager.Instance() as IWGameManager).OnWaterHydrant(false);
            }
        }
    }


    void OnDisable()
    {
        _counter = 0;
    }
}
