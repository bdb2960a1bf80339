// Stand-in for the NGUI toolkit: its static localization (the chosen language and the languages known).
using System.Linq;
using UnityEngine;

public static class Localization
{
	/// <summary>
	/// The languages of the table Resources/Localization, whose first line is "KEY" and then one column a language.
	/// </summary>
	public static string[] knownLanguages
	{
		get
		{
			TextAsset table = Resources.Load<TextAsset>("Localization");
			return table == null ? null : table.text.Split('\n')[0].Trim().Split(',').Skip(1).ToArray();
		}
	}

	/// <summary>
	/// Saved in PlayerPrefs.
	/// </summary>
	public static string language
	{
		get { return PlayerPrefs.GetString("Language", "English"); }
		set { PlayerPrefs.SetString("Language", value); }
	}
}
