// Stand-in for the NGUI toolkit: the grid that lays out its children and the centring of a scrolled list.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;

	protected virtual void Start() { Reposition(); }

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		Transform t = transform;
		for (int i = 0; i < t.childCount; ++i)
			list.Add(t.GetChild(i));
		return list;
	}

	/// <summary>
	/// Puts the children in cells going right, all on one line.
	/// </summary>
	public void Reposition()
	{
		Transform t = transform;
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			child.localPosition = new Vector3(cellWidth * i, 0f, child.localPosition.z);
		}
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnFinished();

	[System.NonSerialized] public OnFinished onFinished;

	GameObject _centered;

	public GameObject centeredObject { get { return _centered; } }

	/// <summary>
	/// Nothing scrolls here, so the centring is done at once and onFinished runs right away.
	/// </summary>
	public void CenterOn(Transform target)
	{
		_centered = target != null ? target.gameObject : null;
		if (onFinished != null)
			onFinished();
	}
}
