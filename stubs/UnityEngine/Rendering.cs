// Stand-in for the Unity engine: renderers, materials, shaders, textures and meshes as plain state; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
		On,
		TwoSided,
		ShadowsOnly
	}
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] _materials = new Material[0];
		// Not copied by Instantiate: a copy makes its own instances when it reads material(s).
		[System.NonSerialized]
		private bool _instanced;
		private Bounds? _bounds;

		public bool enabled { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

		// Without meshes the bounds are a point at the renderer unless set.
		public Bounds bounds
		{
			get => _bounds ?? new Bounds(transform.position, Vector3.zero);
			set => _bounds = value;
		}

		public Material sharedMaterial
		{
			get => _materials.Length > 0 ? _materials[0] : null;
			set => sharedMaterials = new[] { value };
		}

		public Material[] sharedMaterials
		{
			get => (Material[])_materials.Clone();
			set
			{
				_materials = value == null ? new Material[0] : (Material[])value.Clone();
				_instanced = false;
			}
		}

		// Reading material(s) gives this renderer its own copies once, as Unity does.
		public Material material
		{
			get
			{
				Instance();
				return sharedMaterial;
			}
			set
			{
				_materials = new[] { value };
				_instanced = true;
			}
		}

		public Material[] materials
		{
			get
			{
				Instance();
				return sharedMaterials;
			}
			set
			{
				sharedMaterials = value;
				_instanced = true;
			}
		}

		private void Instance()
		{
			if (_instanced)
				return;
			var own = new Material[_materials.Length];
			for (int i = 0; i < own.Length; i++)
				own[i] = _materials[i] == null ? null : new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
			_materials = own;
			_instanced = true;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

		public static int PropertyToID(string name)
		{
			if (!_ids.TryGetValue(name, out int id))
			{
				// Ids here count up from 1 in order of first request; Unity gives arbitrary
				// numbers that hold only within one run.
				id = _ids.Count + 1;
				_ids.Add(name, id);
			}
			return id;
		}
	}

	public class Material : Object
	{
		private static readonly int _colorId = Shader.PropertyToID("_Color");
		private static readonly int _mainTexId = Shader.PropertyToID("_MainTex");
		private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public Shader shader { get; set; }

		public void CopyPropertiesFromMaterial(Material mat)
		{
			_properties.Clear();
			foreach (KeyValuePair<int, object> p in mat._properties)
				_properties.Add(p.Key, p.Value);
		}

		public Color color
		{
			get => GetColor(_colorId);
			set => SetColor(_colorId, value);
		}

		public Texture mainTexture
		{
			get => GetTexture(_mainTexId);
			set => SetTexture(_mainTexId, value);
		}

		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => _properties[nameID] = value;
		public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
		/// <summary>
		/// Values come only from earlier Set calls, so an unset float reads 0 here, where Unity
		/// would read the shader's default.
		/// </summary>
		public float GetFloat(int nameID) => _properties.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
		public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
		public void SetColor(int nameID, Color value) => _properties[nameID] = value;
		public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
		/// <summary>
		/// An unset _Color reads white and any other unset color clear, fixed values in this stub
		/// where Unity reads the shader's defaults.
		/// </summary>
		public Color GetColor(int nameID) => _properties.TryGetValue(nameID, out object v) && v is Color c ? c : (nameID == _colorId ? Color.white : Color.clear);
		public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => _properties[nameID] = value;
		public Texture GetTexture(int nameID) => _properties.TryGetValue(nameID, out object v) ? v as Texture : null;
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// The format and mip flag are dropped, while Unity keeps them on the texture.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
		{
		}

		// Reads from RenderTexture.active; with nothing drawn there is nothing to copy.
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		/// <summary>
		/// Empty here, while Unity uploads changed pixels to the graphics card.
		/// </summary>
		public void Apply()
		{
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		public static RenderTexture active { get; set; }

		/// <summary>
		/// Always a new texture, unlike Unity, which reuses pooled ones; ReleaseTemporary below
		/// does nothing in turn.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);

		public static void ReleaseTemporary(RenderTexture temp)
		{
		}
	}

	public class Mesh : Object
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		public Mesh mesh
		{
			// Gives the shared mesh itself, unlike Unity, which hands back a duplicate the first
			// time and keeps it for this filter.
			get => sharedMesh;
			set => sharedMesh = value;
		}
	}

	public class Flare : Object
	{
	}

	public enum LightShadows
	{
		None,
		Hard,
		Soft
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public float range { get; set; } = 10f;
		public LightShadows shadows { get; set; }
		public int cullingMask { get; set; } = -1;
		public Flare flare { get; set; }
	}
}
