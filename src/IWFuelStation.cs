/*
 * Tells the car game manager when a vehicle enters the station trigger and when the last one
 * leaves.
 */
using UnityEngine;

public class IWFuelStation : IWAsset
{
    /// <summary>
    /// Counts vehicle colliders inside the trigger; the manager hears only changes from 0 to 1 and
    /// from 1 to 0, so a vehicle with several colliders notifies once.
    /// </summary>
    int _counter=0;

    void OnTriggerEnter(Collider other)
    {
        VehicleInputManager vim = other.attachedRigidbody.GetComponent<VehicleInputManager>();
        if (vim != null)
        {
            if (_counter == 0)
            {
                (GameManager.Instance() as CarGameManager).OnFuelStation(true);
            }
            _counter++;
        }
    }

    void OnTriggerExit(Collider other)
    {
        VehicleInputManager vim = other.attachedRigidbody.GetComponent<VehicleInputManager>();
        if (vim != null)
        {
            _counter--;
            if (_counter == 0)
            {
                (GameManager.Instance() as CarGameManager).OnFuelStation(false);
            }
        }
    }

    /// <summary>
    /// Zeroing the count on disable lets the next entry notify again.
    /// </summary>
    void OnDisable()
    {
        _counter = 0;
    }
}
