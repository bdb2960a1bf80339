/*
 * When enabled, turns every child Light on or off to match the climate's night flag, and does
 * nothing if no climate instance exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class IWStreetLight : IWAsset
{
    void OnEnable()
    {
        if (IWClimate.Instance)
        {
            foreach (Light l in GetComponentsInChildren<Light>())
            {
                l.enabled = IWClimate.Instance.Night;
            }
        }
    }
}
