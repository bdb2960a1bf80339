/*
 * Holds inspector data for one cargo type; DataIdx stays -1 until assigned.
 */
using UnityEngine;

public class CargoProperties : MonoBehaviour
{
    public int ID;
    public int TrailerMaterialSlot;
    public Material TrailerMaterial;

    private int _dataIdx = -1;

    public int DataIdx { get => _dataIdx; set => _dataIdx = value; }

    public GameObject Prefab;
}
