// Stand-in for the Unity engine: WWW downloads with .NET's HTTP client; yielding it waits until the download ends.
// The environment variable GAME_DOWNLOAD_HOST (e.g. http://localhost:8000), when set, takes the place of the scheme and
// host of each URL, keeping its path. A failed request (no network) gives empty text.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient _client = new HttpClient();
		private readonly Task<string> _download;

		public WWW(string url)
		{
			string host = Environment.GetEnvironmentVariable("GAME_DOWNLOAD_HOST");
			if (!string.IsNullOrEmpty(host))
				url = host.TrimEnd('/') + new Uri(url).PathAndQuery;
			_download = Download(url);
		}

		private static async Task<string> Download(string url)
		{
			try
			{
				return await _client.GetStringAsync(url);
			}
			catch (Exception)
			{
				return "";
			}
		}

		public override bool keepWaiting => !_download.IsCompleted;
		public string text => _download.IsCompleted ? _download.Result : "";
		public Texture2D texture => null;

		public void Dispose()
		{
		}
	}
}
