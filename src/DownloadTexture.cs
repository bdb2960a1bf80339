/*
 * Downloads an image from url when the component starts and puts it on the attached UITexture. If
 * pixelPerfect is set, the texture is resized to its native pixel size. The downloaded texture is
 * destroyed along with this component.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UITexture))]
public class DownloadTexture : MonoBehaviour
{
	public string url = "http://www.yourwebsite.com/logo.png";
	public bool pixelPerfect = true;

	Texture2D mTex;

	IEnumerator Start ()
	{
		WWW www = new WWW(url);
		yield return www;

		// The texture is read only after the download finishes yielding, and it is assigned only
		// if it is not null.
		mTex = www.texture;

		if (mTex != null)
		{
			UITexture tex = GetComponent<UITexture>();
			tex.mainTexture = mTex;
			if (pixelPerfect) tex.MakePixelPerfect();
		}
		www.Dispose();
	}

	void OnDestroy ()
	{
		if (mTex != null)
		{
			// The downloaded texture belongs to this component, so it is destroyed here with it.
			Destroy(mTex);
		}
	}
}
