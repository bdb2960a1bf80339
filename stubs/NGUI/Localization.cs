// Stand-in for the NGUI toolkit: its static localization (the chosen language and the languages known).
using UnityEngine;

public static class Localization
{
	static string _language;
	static string[] _known;
	static bool _loaded;

	/// <summary>
	/// The languages named in the header row ("KEY,English,...") of the Resources "Localization"
	/// table; null when the game ships none.
	/// </summary>
	public static string[] knownLanguages
	{
		get
		{
			if (!_loaded)
			{
				_loaded = true;
				TextAsset asset = Resources.Load("Localization") as TextAsset;
				if (asset != null)
				{
					string header = asset.text.Split('\n')[0].Trim();
					string[] cells = header.Split(',');
					if (cells.Length > 1)
					{
						_known = new string[cells.Length - 1];
						System.Array.Copy(cells, 1, _known, 0, _known.Length);
					}
				}
			}
			return _known;
		}
	}

	/// <summary>
	/// Saved in PlayerPrefs; a change sends OnLocalize to every active object.
	/// </summary>
	public static string language
	{
		get
		{
			if (_language == null)
			{
				string[] known = knownLanguages;
				_language = PlayerPrefs.GetString("Language", known != null && known.Length > 0 ? known[0] : "English");
			}
			return _language;
		}
		set
		{
			if (value == language)
				return;
			_language = value;
			PlayerPrefs.SetString("Language", value);
			foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
				if (go.transform.parent == null)
					go.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
		}
	}
}
