using System.Collections.Generic;
using UnityEngine;

public class IWStreetLight : IWAsset
{
    /// <summary>
    /// The lights follow night only when enabled; with no climate instance they keep their current
    /// state.
    /// </summary>
    void OnEnable()
    {
        if (IWClimate.Instance)
        {
            List<Light> lights = new List<Light>(GetComponentsInChildren<Light>());
            foreach (Light l in lights)
            {
                l.enabled = IWClimate.Instance.Night;
            }
        }
    }
}
