using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Shared helpers: callback types, readers for JSON dictionaries, colours, transform helpers,
/// hashes and the save encryption.
/// </summary>
public static class SSTools
{
	public delegate void Callback();
	public delegate void CallbackArg(object arg);
	public delegate bool IsCallbackArg(object arg);

	public static Color darkgreen = new Color(0f, 0.5f, 0f);
	public static Color orange = new Color(1f, 0.55f, 0f);
	public static Color bluecrayola = new Color(0.12f, 0.46f, 1f);
	public static Color reflectiongrey = new Color(0.6f, 0.6f, 0.6f);

	// Dictionary readers. Values arrive from JSON as long, double, string or bool; a missing key
	// gives the type's default.

	public static int GetDictInt(string key, IDictionary d)
	{
		object v = GetValue(key, d);
		return v == null ? 0 : (int)Math.Round(ToDouble(v));
	}

	public static float GetDictFloat(string key, IDictionary d)
	{
		object v = GetValue(key, d);
		return v == null ? 0f : (float)ToDouble(v);
	}

	public static bool GetDictBool(string key, IDictionary d)
	{
		object v = GetValue(key, d);
		if (v is bool)
		{
			return (bool)v;
		}
		if (v is string)
		{
			return string.Equals((string)v, "true", StringComparison.OrdinalIgnoreCase) || ToDouble(v) != 0;
		}
		return v != null && ToDouble(v) != 0;
	}

	public static string GetDictString(string key, IDictionary d)
	{
		object v = GetValue(key, d);
		if (v == null || v is string)
		{
			return v as string;
		}
		return Convert.ToString(v, CultureInfo.InvariantCulture);
	}

	public static float ToFloat(object v)
	{
		return (float)ToDouble(v);
	}

	private static object GetValue(string key, IDictionary d)
	{
		if (d == null || !d.Contains(key))
		{
			return null;
		}
		return d[key];
	}

	private static double ToDouble(object v)
	{
		if (v == null)
		{
			return 0;
		}
		if (v is bool)
		{
			return (bool)v ? 1 : 0;
		}
		if (v is string)
		{
			double r;
			return double.TryParse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : 0;
		}
		try
		{
			return Convert.ToDouble(v, CultureInfo.InvariantCulture);
		}
		catch (Exception)
		{
			return 0;
		}
	}

	// Time and maths

	/// <summary>
	/// Wall clock in whole seconds since 1970, so times saved in one session compare in the next.
	/// </summary>
	public static int Seconds()
	{
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	/// <summary>
	/// "m:ss", or "h:mm:ss" from an hour up; negative times show as "0:00".
	/// </summary>
	public static string FormatTime(int seconds)
	{
		TimeSpan t = TimeSpan.FromSeconds(Math.Max(0, seconds));
		if (t.TotalHours >= 1)
		{
			return string.Format("{0}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
		}
		return string.Format("{0}:{1:00}", t.Minutes, t.Seconds);
	}

	/// <summary>
	/// Brings an euler angle (0..360 from the engine) into -180..180 before clamping it.
	/// </summary>
	public static float ClampAngle(float angle, float min, float max)
	{
		angle %= 360f;
		if (angle > 180f)
		{
			angle -= 360f;
		}
		else if (angle < -180f)
		{
			angle += 360f;
		}
		return Mathf.Clamp(angle, min, max);
	}

	public static float cDistanceSq(float x1, float z1, float x2, float z2)
	{
		float dx = x2 - x1;
		float dz = z2 - z1;
		return dx * dx + dz * dz;
	}

	public static uint RotateLeft(uint value, int count)
	{
		return GameManager.RotateLeft(value, count);
	}

	/// <summary>
	/// Number of lanes set in a fixed-size waypoint array.
	/// </summary>
	public static int GetArrayLength(TrafficWaypoint[] arr)
	{
		int n = 0;
		if (arr != null)
		{
			foreach (TrafficWaypoint w in arr)
			{
				if (w)
				{
					n++;
				}
			}
		}
		return n;
	}

	// Scene helpers

	public static Transform FindChildTransform(string name, Transform root, bool recursive)
	{
		return GameManager.FindChildTransform(name, root);
	}

	public static bool IsParentTransform(Transform child, Transform parent)
	{
		return GameManager.IsParentTransform(child, parent);
	}

	/// <summary>
	/// The world bounds of every renderer under the object, or an empty box at its position.
	/// </summary>
	public static Bounds CalculateBounds(GameObject go)
	{
		Bounds b = new Bounds(go.transform.position, Vector3.zero);
		bool first = true;
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
		{
			if (first)
			{
				b = r.bounds;
				first = false;
			}
			else
			{
				b.Encapsulate(r.bounds);
			}
		}
		return b;
	}

	public static void CopyMaterial(Material dst, Material src)
	{
		if (dst && src)
		{
			dst.CopyPropertiesFromMaterial(src);
		}
	}

	public static string GetDeviceDescription()
	{
		return System.Runtime.InteropServices.RuntimeInformation.OSDescription + " " + System.Runtime.InteropServices.RuntimeInformation.OSArchitecture;
	}

	// Hashes, Base64 and the save encryption

	public static string GetHexString(byte[] bytes)
	{
		return Convert.ToHexString(bytes).ToLowerInvariant();
	}

	public static byte[] GetMD5(string s)
	{
		return MD5.HashData(Encoding.UTF8.GetBytes(s));
	}

	public static string GetBase64(byte[] bytes)
	{
		return Convert.ToBase64String(bytes);
	}

	/// <summary>
	/// Decodes Base64; null when the text is not Base64.
	/// </summary>
	public static byte[] GetBytes(string base64)
	{
		try
		{
			return Convert.FromBase64String(base64);
		}
		catch (Exception)
		{
			return null;
		}
	}

	/// <summary>
	/// AES with a key and IV derived from the password and salt; gives Base64, or null on failure.
	/// </summary>
	public static string Encrypt(string plain, string password, byte[] salt)
	{
		try
		{
			using (Aes aes = CreateAes(password, salt))
			{
				byte[] data = Encoding.UTF8.GetBytes(plain);
				return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
			}
		}
		catch (Exception)
		{
			return null;
		}
	}

	/// <summary>
	/// The inverse of Encrypt with the same password and salt; null when anything does not match.
	/// </summary>
	public static string Decrypt(string cipher, string password, byte[] salt)
	{
		try
		{
			using (Aes aes = CreateAes(password, salt))
			{
				byte[] data = Convert.FromBase64String(cipher);
				return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
			}
		}
		catch (Exception)
		{
			return null;
		}
	}

	private static Aes CreateAes(string password, byte[] salt)
	{
		byte[] km = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 1000, HashAlgorithmName.SHA256, 48);
		Aes aes = Aes.Create();
		aes.Key = km.AsSpan(0, 32).ToArray();
		aes.IV = km.AsSpan(32, 16).ToArray();
		return aes;
	}
}
