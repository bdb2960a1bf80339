// Stand-in for the NGUI toolkit: its static helpers (object building, layers, UI sound, colour markup) and its marker attribute.
using UnityEngine;

/// <summary>
/// Marks toolkit types whose names must survive obfuscation; nothing reads it here.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.All)]
public class DoNotObfuscateNGUI : System.Attribute
{
}

public static class NGUITools
{
	// Scales every PlaySound volume.
	public static float soundVolume = 1f;

	/// <summary>
	/// Plays the clip on the audio listener's object, where the UI sounds live.
	/// </summary>
	public static AudioSource PlaySound(AudioClip clip, float volume)
	{
		volume *= soundVolume;
		if (clip == null || volume <= 0.01f)
			return null;
		AudioListener listener = Object.FindObjectOfType<AudioListener>();
		if (listener == null)
			return null;
		AudioSource source = AddMissingComponent<AudioSource>(listener.gameObject);
		source.clip = clip;
		source.volume = volume;
		source.Play();
		return source;
	}

	/// <summary>
	/// A copy of the prefab under the parent, reset to the parent's origin and on its layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// Looks at the object and then up its parents, active or not.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go.GetComponentInParent<T>(true);
	}

	public static T AddMissingComponent<T>(GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
			comp = go.AddComponent<T>();
		return comp;
	}

	// A destroyed object leaves its parent at once, so child lists stop counting it.
	public static void Destroy(Object obj)
	{
		if (obj == null)
			return;
		GameObject go = obj as GameObject;
		if (go != null)
			go.transform.parent = null;
		Object.Destroy(obj);
	}

	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		Camera main = Camera.main;
		if (main != null && (main.cullingMask & mask) != 0)
			return main;
		foreach (Camera cam in Object.FindObjectsOfType<Camera>())
			if ((cam.cullingMask & mask) != 0)
				return cam;
		return null;
	}

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i)
			SetLayer(t.GetChild(i).gameObject, layer);
	}
}

/// <summary>
/// Colour codes as used in label markup: [RRGGBB] and [RRGGBBAA].
/// </summary>
public static class NGUIText
{
	static int Channel(float v)
	{
		return Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
	}

	public static string EncodeColor(Color c)
	{
		return Channel(c.r).ToString("X2") + Channel(c.g).ToString("X2") + Channel(c.b).ToString("X2");
	}

	public static string EncodeColor32(Color c)
	{
		return EncodeColor(c) + Channel(c.a).ToString("X2");
	}

	/// <summary>
	/// Reads six hex digits at offset as an opaque colour; text too short gives white.
	/// </summary>
	public static Color ParseColor(string text, int offset)
	{
		if (text == null || offset < 0 || text.Length < offset + 6)
			return Color.white;
		int rgb;
		if (!int.TryParse(text.Substring(offset, 6), System.Globalization.NumberStyles.HexNumber, null, out rgb))
			return Color.white;
		return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f);
	}
}
