/*
 * Alternates an asset between a normal and a low-detail prefab id, counting calls.
 */
using System;
using UnityEngine;

[Serializable]
public class IWQuality
{
    public int PrefabNormal;
    public int PrefabLow;

    private int _count;

    public IWQuality(int normal, int low)
    {
        PrefabNormal = normal;
        PrefabLow = low;
    }

    /// <summary>
    /// Quality 3 gives low, low, normal, repeating; zero or less always gives normal.
    /// </summary>
    public int GetNextPrefabId(int quality)
    {
        _count++;
        if(quality <= 0 || (_count % quality) == 0)
        {
            return PrefabNormal;
        }
        return PrefabLow;
    }

    public void Reset()
    {
        _count = 0;
    }
}
