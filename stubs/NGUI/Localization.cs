// Stand-in for the NGUI toolkit: its static localization (the chosen language and the languages known).
using UnityEngine;

public static class Localization
{
	/// <summary>
	/// The game ships no language table, so no languages are known.
	/// </summary>
	public static string[] knownLanguages
	{
		get { return null; }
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
