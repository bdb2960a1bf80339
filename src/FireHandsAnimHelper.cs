/*
 * Forwards four parameterless water open and close notifications to the FPSMovement found in this
 * object's parents, which Start looks up once.
 */
using UnityEngine;

public class FireHandsAnimHelper : MonoBehaviour
{
    private FPSMovement _fps;

    private void Start()
    {
        _fps = GetComponentInParent<FPSMovement>();
    }

    private void StartOpen()
    {
        _fps.OnWaterOpening();
    }

    private void EndOpen()
    {
        _fps.OnWaterOpened();
    }

    private void StartClose()
    {
        _fps.OnWaterClosing();
    }

    private void EndClose()
    {
        _fps.OnWaterClosed();
    }
}
