/*
 * Holds one fire location's fixed data, parsed from a list, together with its changing state:
 * fire, reset and extinguish times, current level, and water used. Only Number, reset time, fire
 * time and level pass through Serialize and Deserialize. Reset clears the state values but leaves
 * the grid position, max level and GPS distance unchanged. A location is available when both fire
 * and reset times are zero, and burned when fire time is zero but reset time is not.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FireObjectData
{
    public int Number;
    public string Name;
    public string Key;
    public int Category;
    public IWDirection AccessFrom;

    private int _resettime;
    private int _firetime;
    private int _extime;
    private int _lod;
    private int _x;
    private int _y;
    private int _maxlod;
    private float _waterused;
    private int _lastgpsdistance;

    /// <summary>
    /// Expected list layout: index 0 is the key, 1 the category, 2 the name, 3 the max level, and 4
    /// an optional access direction. Name and key are read with "as string", so non-string entries
    /// become null.
    /// </summary>
    public FireObjectData(int nr, System.Collections.IList lst)
    {
        int cat = Convert.ToInt32(lst[1]);
        string nm = lst[2] as string;
        string k = lst[0] as string;
        Number = nr;
        Name = nm;
        Key = k;
        Category = cat;
        _maxlod = Convert.ToInt32(lst[3]);
        if (lst.Count > 4)
            AccessFrom = (IWDirection)Convert.ToInt32(lst[4]);
        // A stored IWNone means no restriction, so the four directions are combined as flags.
        if (AccessFrom == IWDirection.IWNone)
            AccessFrom = IWDirection.IWNorth | IWDirection.IWSouth | IWDirection.IWWest | IWDirection.IWEast; //All direction allowed

        //Posizione sulla griglia
        int idx = k.IndexOf("_");
        // The key holds the grid cell as "x_y", so "12_7" gives X 12 and Y 7. A key without "_"
        // makes Substring throw, and non-numeric parts make int.Parse throw.
        _x = int.Parse(k.Substring(0, idx));
        _y = int.Parse(k.Substring(idx + 1));
    }

    /// <summary>
    /// Index 0 is Number. Deserialize skips it and reads indexes 1 to 3 in this same order, so the
    /// two methods must change together.
    /// </summary>
    public object Serialize()
    {
        return new List<object>() { Number, _resettime, _firetime, _lod };
    }

    public void Deserialize(System.Collections.IList lst)
    {
        _resettime = Convert.ToInt32(lst[1]);
        _firetime = Convert.ToInt32(lst[2]);
        _lod = Convert.ToInt32(lst[3]);
    }

    public void Reset()
    {
        _firetime = 0;
        _resettime = 0;
        _lod = 0;
        _extime = 0;
        _waterused = 0;
    }

    public int MaxLod
    {
        get { return _maxlod; }
    }

    public int LastGPSDistance
    {
        get { return _lastgpsdistance; }
        set { _lastgpsdistance = value; }
    }

    public int X
    {
        get { return _x; }
    }

    public int Y
    {
        get { return _y; }
    }


    public int FireTime
    {
        get
        {
            return _firetime;
        }
        set
        {
            _firetime = value;
        }
    }

    public int ExtinguishTime
    {
        get
        {
            return _extime;
        }
        set
        {
            _extime = value;
        }
    }

    public int ResetTime
    {
        get
        {
            return _resettime;
        }
        set
        {
            _resettime = value;
        }
    }

    public int FireLod
    {
        get
        {
            return _lod;
        }
        set
        {
            _lod = value;
        }
    }

    public bool Burned
    {
        get
        {
            return (_firetime == 0 && _resettime != 0);
        }
    }

    public bool IsAvailable()
    {
        return (_resettime == 0 && _firetime == 0);
    }

    public float WaterUsed
    {
        get { return _waterused; }
        set { _waterused = value; }
    }

}
