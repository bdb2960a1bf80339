// Stand-in for the third-party MiniJSON utility: plain-object JSON on top of System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSONSS
{
	/// <summary>
	/// Objects come back as Dictionary&lt;string,object&gt;, arrays as List&lt;object&gt;, integers as long,
	/// other numbers as double; invalid text gives null.
	/// </summary>
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						dict[p.Name] = ToObject(p.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					if (e.TryGetInt64(out l))
					{
						return l;
					}
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
				{
					Write(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object value)
		{
			if (value == null)
			{
				w.WriteNullValue();
			}
			else if (value is string s)
			{
				w.WriteStringValue(s);
			}
			else if (value is bool b)
			{
				w.WriteBooleanValue(b);
			}
			else if (value is IDictionary dict)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry entry in dict)
				{
					w.WritePropertyName(entry.Key.ToString());
					Write(w, entry.Value);
				}
				w.WriteEndObject();
			}
			else if (value is IList list)
			{
				w.WriteStartArray();
				foreach (object item in list)
				{
					Write(w, item);
				}
				w.WriteEndArray();
			}
			else if (value is float f)
			{
				// A NaN or infinite float or double throws here, where MiniJSON writes its text
				// form.
				w.WriteNumberValue(f);
			}
			else if (value is double d)
			{
				w.WriteNumberValue(d);
			}
			else if (value is int || value is long || value is uint || value is short || value is ushort || value is byte || value is sbyte)
			{
				w.WriteNumberValue(Convert.ToInt64(value));
			}
			else
			{
				w.WriteStringValue(value.ToString());
			}
		}
	}
}
