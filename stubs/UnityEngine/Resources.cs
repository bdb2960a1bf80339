// Stand-in for the Unity engine: Resources.Load of text assets from <app folder>/Resources, and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] _bytes;

		internal TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			_bytes = bytes;
		}

		public string text => new StreamReader(new MemoryStream(_bytes), Encoding.UTF8, true).ReadToEnd();
		public override string ToString() => text;
	}

	public static class Resources
	{
		private static readonly Dictionary<string, TextAsset> _loaded = new Dictionary<string, TextAsset>();

		// path is relative to Resources/ and has no extension; any file of that name matches.
		public static Object Load(string path)
		{
			if (_loaded.TryGetValue(path, out TextAsset asset))
				return asset;
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string dir = Path.GetDirectoryName(full);
			string file = Directory.Exists(dir)
				? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault()
				: null;
			if (file == null)
				return null;
			// Every matching file becomes a TextAsset whatever its extension, where Unity would
			// load images or prefabs as their own asset types.
			return _loaded[path] = new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset = Load(path);
			return asset != null && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		internal static void Clear() => _loaded.Clear();
	}
}
