/*
 * A vehicle asset whose material in one renderer slot is chosen from Mats. The chosen index is
 * what gets serialized, and -1 means a random pick each time it is applied.
 */
using System.Collections;
using UnityEngine;

public class IWVehicle : IWAsset
{
    public Material[] Mats;

    public int MaterialSlot;

    public Renderer VehicleMesh;


    [SerializeField]
    [HideInInspector]
    public int MaterialIndex = -1;


    override public void DeSerializeCustom(object custom)
    {
        // A null value leaves MaterialIndex unchanged and applies no material.
        if (null == custom)
            return;
        IList recs = custom as IList;
        this.MaterialIndex = System.Convert.ToInt32(recs[0]);
        SetMaterial(this.MaterialIndex);
    }


    override public object SerializeCustom()
    {
        return new System.Collections.Generic.List<object>() {
            this.MaterialIndex
        };
    }


    /// <summary>
    /// Accepts -1 (random) through Mats.Length-1; other indices are ignored. The sharedMaterials
    /// array is copied, edited and assigned back, because editing the returned array alone does not
    /// change the renderer.
    /// </summary>
    public void SetMaterial(int idx)
    { 
        if (idx < -1)
            return;
        if (idx >= Mats.Length)
            return;
        Material mat = idx == -1 ? Mats[Random.Range(0, Mats.Length)] : Mats[idx];
        Material [] mats = VehicleMesh.sharedMaterials;
        mats[this.MaterialSlot] = mat;
        VehicleMesh.sharedMaterials = mats;
    }
}
