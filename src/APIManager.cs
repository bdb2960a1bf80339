using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

/// <summary>
/// The game's server, answered in-process: each URL has a handler that reads the request keys,
/// changes the server state and fills the reply. The state is saved with the game under "LS".
/// </summary>
public class APIManager
{
	public delegate void _ResponseCallback(APIResponse r);

	/// <summary>
	/// Fills the reply and returns an error code, or null on success.
	/// </summary>
	private delegate string _Handler(Dictionary<string, object> data, Dictionary<string, object> reply);

	private static APIManager _instance;

	private Dictionary<string, _Handler> _handlers = new Dictionary<string, _Handler>();
	private Dictionary<string, object> _state = new Dictionary<string, object>();
	private string _offset;

	private APIManager()
	{
		ResetObmetro();
	}

	public static APIManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new APIManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Salt mixed into the save checksums of this session.
	/// </summary>
	public string Offset { get { return _offset; } }

	/// <summary>
	/// Seconds the oldest open request has waited; requests are answered at once, so always 0.
	/// </summary>
	public float WaitTime { get { return 0f; } }

	/// <summary>
	/// Starts a new session salt; called before the game introduces itself.
	/// </summary>
	public void ResetObmetro()
	{
		_offset = SSTools.GetHexString(RandomNumberGenerator.GetBytes(8));
	}

	/// <summary>
	/// Answers before returning. An unknown URL answers "errUnknown".
	/// </summary>
	public void SendRequest(string url, Dictionary<string, object> data, _ResponseCallback callback, object context = null)
	{
		var reply = new Dictionary<string, object>();
		_Handler handler;
		string error = _handlers.TryGetValue(url, out handler) ? handler(data, reply) : "errUnknown";
		// Through JSON, so callers get a server reply's shapes: long, double, List<object>.
		string text = MiniJSONSS.Json.Serialize(reply);
		if (callback != null)
		{
			var dict = MiniJSONSS.Json.Deserialize(text) as IDictionary;
			callback(new APIResponse(new APIRequest(url, data), callback, context, error, dict, text));
		}
	}

	public object Serialize()
	{
		return _state;
	}

	public void Deserialize(IDictionary d)
	{
		_state.Clear();
		if (d == null)
		{
			return;
		}
		foreach (DictionaryEntry e in d)
		{
			_state[(string)e.Key] = e.Value;
		}
	}
}
