/*
 * Static properties report that preview is supported, with constant accompanying text.
 */
using UnityEngine;

public class CameraPathPreviewSupport
{
	public static bool previewSupported { get { return true; } }
	public static string previewSupportedText { get { return string.Empty; } }
}
