/*
 * Describes a sub-level placed into a parent grid: its name, attach and anchor cells, whether to
 * load cells and assets, and editor foldout state. Its two key methods translate "x_y" cell keys
 * between sub-level and parent coordinates using the offset attach minus anchor.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class IWSubLevel
{
    [SerializeField]
    public string Name;

    [SerializeField]
    public Vector2 AttachLocation;

    [SerializeField]
    public Vector2 AnchorLocation;

    [SerializeField]
    public bool LoadCells;

    [SerializeField]
    public bool LoadAssets;


    /// <summary>
    /// The foldout properties use private backing fields with no SerializeField attribute, so Unity
    /// does not save them with the rest.
    /// </summary>
    public bool AttachFoldout
    {
        set { this._attachFoldout = value; }
        get { return this._attachFoldout; }
    }


    public bool AnchorFoldout
    {
        set { this._anchorFoldout = value; }
        get { return this._anchorFoldout; }
    }


    public bool Foldout
    {
        set { this._foldout = value; }
        get { return this._foldout; }
    }


    public IWSubLevel()
    {}


    /// <summary>
    /// "attach" and "anchor" must be two-element lists whose entries are boxed longs; the
    /// (int)(long) casts throw on any other numeric type.
    /// </summary>
    public IWSubLevel(IDictionary d)
    {
        this.Name = d["name"] as string;
        IList attachloc = d["attach"] as IList;
        IList anchor = d["anchor"] as IList;
        this.AttachLocation.x = (int)(long)attachloc[0];
        this.AttachLocation.y = (int)(long)attachloc[1];
        this.AnchorLocation.x = (int)(long)anchor[0];
        this.AnchorLocation.y = (int)(long)anchor[1];
        this.LoadCells = SSTools.GetDictBool("loadcells", d);
        this.LoadAssets = SSTools.GetDictBool("loadassets", d);
    }


    /// <summary>
    /// Keys must contain an underscore; with none, sep is -1 and Substring throws. Example: attach
    /// (10,5), anchor (2,1), key "3_4" gives 3+10-2=11 and 4+5-1=8, so "11_8".
    /// </summary>
    public string GetKey(string dkey)
    {
        int sep = dkey.IndexOf("_");
        int x = int.Parse(dkey.Substring(0, sep));
        int y = int.Parse(dkey.Substring(sep+1));
        x += Mathf.RoundToInt(this.AttachLocation.x) + Mathf.RoundToInt(this.AnchorLocation.x) * -1;
        y += Mathf.RoundToInt(this.AttachLocation.y) + Mathf.RoundToInt(this.AnchorLocation.y) * -1;
        return x.ToString() + "_" + y.ToString();
    }


    /// <summary>
    /// Subtracts the same attach-minus-anchor offset that GetKey adds, so with attach (10,5) and
    /// anchor (2,1) the key "11_8" maps back to "3_4".
    /// </summary>
    public string GetReverseKey(string dkey)
    {
        int sep = dkey.IndexOf("_");
        int x = int.Parse(dkey.Substring(0, sep));
        int y = int.Parse(dkey.Substring(sep + 1));
        x -= Mathf.RoundToInt(this.AttachLocation.x) - Mathf.RoundToInt(this.AnchorLocation.x);
        y -= Mathf.RoundToInt(this.AttachLocation.y) - Mathf.RoundToInt(this.AnchorLocation.y);
        return x.ToString() + "_" + y.ToString();
    }


    private bool _attachFoldout;
    private bool _anchorFoldout;
    private bool _foldout;
}
