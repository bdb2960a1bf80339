// Stand-in for the Unity engine: WWW downloads; there is no network, so each request ends at once with no content.
using System;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		public WWW(string url)
		{
		}

		public string text => "";
		public Texture2D texture => null;

		public void Dispose()
		{
		}
	}
}
