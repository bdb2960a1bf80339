// Stand-in for the Unity engine: JsonUtility, handed on to System.Text.Json with public fields included.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
		{
			IncludeFields = true,
			NumberHandling = JsonNumberHandling.AllowReadingFromString
		};

		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, _options);
	}
}
