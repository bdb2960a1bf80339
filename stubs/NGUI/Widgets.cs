// Stand-in for the NGUI toolkit: the drawn elements (widgets, labels, sprites, textures, panels) as plain state.
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }

	public Transform cachedTransform { get { return transform; } }

	// Anchors are not modelled: widgets keep the positions and sizes they are given.
	public void UpdateAnchors() { }
}

public class UIWidget : UIRect
{
	[SerializeField] Color _color = Color.white;
	[SerializeField] int _width = 100;
	[SerializeField] int _height = 100;

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public override float alpha
	{
		get { return _color.a; }
		set { _color.a = value; }
	}

	public int width
	{
		get { return _width; }
		set { _width = value; }
	}

	public int height
	{
		get { return _height; }
		set { _height = value; }
	}

	// Widgets are centred on their transform.
	public Vector3 worldCenter { get { return transform.position; } }
}

public class UILabel : UIWidget
{
	[SerializeField] string _text = "";
	[SerializeField] int _fontSize = 16;

	static readonly Regex _url = new Regex(@"\[url=([^\]]*)\]");

	/// <summary>
	/// The displayed text, with NGUI markup such as [ff0000]...[-] left in.
	/// </summary>
	public string text
	{
		get { return _text; }
		set { _text = value ?? ""; }
	}

	public int fontSize
	{
		get { return _fontSize; }
		set { _fontSize = value; }
	}

	/// <summary>
	/// Glyphs are not laid out, so the link under any point is the first [url=...] link of the text.
	/// </summary>
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		Match m = _url.Match(_text);
		return m.Success ? m.Groups[1].Value : null;
	}
}

public class UISprite : UIWidget
{
	[SerializeField] string _spriteName;
	[SerializeField] float _fillAmount = 1f;

	public string spriteName
	{
		get { return _spriteName; }
		set { _spriteName = value; }
	}

	public float fillAmount
	{
		get { return _fillAmount; }
		set { _fillAmount = Mathf.Clamp01(value); }
	}
}

public class UITexture : UIWidget
{
	[SerializeField] Texture _mainTexture;

	public Texture mainTexture
	{
		get { return _mainTexture; }
		set { _mainTexture = value; }
	}

	public void MakePixelPerfect()
	{
		if (_mainTexture != null)
		{
			width = _mainTexture.width;
			height = _mainTexture.height;
		}
	}
}

public class UIPanel : UIRect
{
	[SerializeField] float _alpha = 1f;

	public override float alpha
	{
		get { return _alpha; }
		set { _alpha = Mathf.Clamp01(value); }
	}
}
