using System.Collections;

/// <summary>
/// The reply to one request: its error code (null on success), the reply keys, and the callback
/// and context the request was sent with.
/// </summary>
public class APIResponse
{
	public APIResponse(APIRequest request, APIManager._ResponseCallback callback, object context, string error, IDictionary dict, object data)
	{
		Request = request;
		Callback = callback;
		Context = context;
		Error = error;
		Dict = dict;
		Data = data;
	}

	public APIRequest Request { get; private set; }

	public APIManager._ResponseCallback Callback { get; private set; }

	public object Context { get; private set; }

	public string Error { get; private set; }

	public IDictionary Dict { get; private set; }

	/// <summary>
	/// The reply as text.
	/// </summary>
	public object Data { get; private set; }

	public bool IsResponseSuccess()
	{
		return string.IsNullOrEmpty(Error);
	}
}
