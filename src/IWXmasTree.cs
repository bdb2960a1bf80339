/*
 * Cycles one material slot of the lights renderer through Mats, advancing every CycleTime seconds.
 */
using UnityEngine;

public class IWXmasTree : IWAsset
{
    public Renderer LightsRenderer;
    public Material[] Mats;
    public int MaterialSlot;
    public float CycleTime = 1;

    private int _midx;
    private float _changeTime;
    

    public void Start()
    {
        _changeTime = Time.time + CycleTime;
    }


    public void Update()
    {
        if (Time.time > _changeTime)
        {
            _changeTime = Time.time + CycleTime;
            // The index starts at 0, so the first change shows Mats[1]; with three materials the
            // order is 1, 2, 0, 1.
            _midx++;
            _midx %= Mats.Length;
            Material[] mats = LightsRenderer.sharedMaterials;
            mats[this.MaterialSlot] = Mats[_midx];
            LightsRenderer.sharedMaterials = mats;
        }
    }
}
