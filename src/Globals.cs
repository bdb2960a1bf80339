using System;

/// <summary>
/// Build-wide settings and the scene the level loader opens next.
/// </summary>
public static class Globals
{
	public const string VERSION = "1.0.0";
	public const string PRIVACY_URL = "https://downloads.example/privacy.html";
	public const string CloudSaveName = "savegame";

	public static bool Beta = false;
	public static bool ShowFPS = false;
	public static int WorldId = 1;

	/// <summary>
	/// ID of the paint whose colour the player mixes with the sliders.
	/// </summary>
	public static int CustomPaintId = 100;

	/// <summary>
	/// Read and cleared by the LevelLoader scene.
	/// </summary>
	public static string NextLevelName { get; set; } = "IW_World";

	/// <summary>
	/// True on devices with less than 1.5 GB of memory available.
	/// </summary>
	public static bool IsLowMemory()
	{
		return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes < 1536L * 1024 * 1024;
	}
}
