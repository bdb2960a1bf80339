using System.Collections.Generic;

/// <summary>
/// A request as sent, kept with its reply so it can be sent again.
/// </summary>
public class APIRequest
{
	public APIRequest(string url, Dictionary<string, object> data)
	{
		Url = url;
		Data = data;
	}

	public string Url { get; private set; }

	public Dictionary<string, object> Data { get; private set; }
}
