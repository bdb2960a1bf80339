/*
 * Inspector pairing of a normal asset with its low-quality counterpart.
 */
using System;
using UnityEngine;

[Serializable]
public class IWQualityData : MonoBehaviour
{
    public IWAsset Normal;
    public IWAsset Low;
}
