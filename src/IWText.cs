/*
 * A text asset that shows its string by having the shared IWTextManager render it into a texture.
 * Deserializing sets the text, size, background colour and scale, then raises an update flag.
 * Update retries the render each frame until the manager accepts it. Each instance owns a copy of
 * BaseMaterial and the texture rendered into it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class IWText : IWAsset
{
    [SerializeField]
    [HideInInspector]
	public string Text = "IWText";

    [SerializeField]
    [HideInInspector]
    public int FontSize = 24;

    [SerializeField]
    [HideInInspector]
    public Color BackColor;

    [SerializeField]
    [HideInInspector]
    public float Scale = 1.0f;


    public Material BaseMaterial;

    private bool _update;
    private Material _mat;
    private Vector3 _scale;

    /// <summary>
    /// Keeps the prefab's original scale so Scale multiplies it rather than compounding on repeated
    /// deserialization.
    /// </summary>
    void Awake()
    {
        _scale = Transf.localScale;
    }

    public Material Mat
    {
        get
        {
            return _mat;
        }
    }

    /// <summary>
    /// Expects [text, fontSize, [r,g,b,a], scale]; Convert accepts long or double entries. With an
    /// original scale (1,1,1) and Scale 2, the object becomes (2,2,2).
    /// </summary>
    override public void DeSerializeCustom(object custom)
    {
        IList values = custom as IList;
        this.Text = values[0] as string;
        this.FontSize = System.Convert.ToInt32(values[1]);
        IList backColor = values[2] as IList;
        this.BackColor.r = (float)System.Convert.ToDouble(backColor[0]);
        this.BackColor.g = (float)System.Convert.ToDouble(backColor[1]);
        this.BackColor.b = (float)System.Convert.ToDouble(backColor[2]);
        this.BackColor.a = (float)System.Convert.ToDouble(backColor[3]);
        this.Scale = (float)System.Convert.ToDouble(values[3]);
        Transf.localScale = _scale * Scale;
        _update = true;
    }


    override public object SerializeCustom()
    {
        return new List<object>() {
            this.Text,
            this.FontSize,
            new List<float>() { this.BackColor.r, this.BackColor.g, this.BackColor.b, this.BackColor.a },
            this.Scale
        };
    }


    void OnDestroy()
    {
        // The copy and the texture rendered for it belong to this text alone.
        if (_mat)
        {
            Destroy(_mat.mainTexture);
            Destroy(_mat);
        }
    }


    protected void Update()
    {
        if (_update)
            UpdateText();
    }


    private void UpdateText()
    {
        // Each early return leaves _update set, so the next Update tries again once the manager,
        // the base material and a free manager are all available.
        if (!_update)
            return;
        if (null == IWTextManager.Instance)
            return;
        if (null == BaseMaterial)
            return;
        IWTextManager twm = IWTextManager.Instance;
        if (twm.IsBusy())
        {
            return;
        }

        // The flag is cleared only once the request is certain to be sent, so a busy manager never
        // drops a pending text.
        _update = false;
            
        // The copy is made once per instance. Its texture is cleared so the manager creates a
        // fresh Texture2D instead of reading pixels into one shared with BaseMaterial.
        if (null == _mat)
        {
            _mat = new Material(BaseMaterial);
            _mat.mainTexture = null;
        }
        twm.RenderText(Text, FontSize, BackColor, _mat, GetComponent<Renderer>());
    }
}
