using UnityEngine;

/// <summary>
/// Values attached to a UI object: a number and a text set in the scene, and any object set at
/// run time.
/// </summary>
public class Tag : MonoBehaviour
{
	public int IntValue;
	public string StringValue;

	private object _objectValue;

	public object ObjectValue
	{
		get { return _objectValue; }
		set { _objectValue = value; }
	}
}
