// Stand-in for the NGUI toolkit: the grid that lays out its children and the centring of a scrolled list.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	// Cells per row (or column when vertical); 0 puts every child on one line.
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = false;
	public bool repositionNow = false;

	protected virtual void Start() { Reposition(); }

	protected virtual void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		Transform t = transform;
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf)
				list.Add(child);
		}
		return list;
	}

	/// <summary>
	/// Puts the children in cells going right (or down), starting a new line after maxPerLine.
	/// </summary>
	public void Reposition()
	{
		int x = 0, y = 0;
		foreach (Transform t in GetChildList())
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);
	public delegate void OnFinished();

	[System.NonSerialized] public OnCenterCallback onCenter;
	[System.NonSerialized] public OnFinished onFinished;

	GameObject _centered;

	public GameObject centeredObject { get { return _centered; } }

	/// <summary>
	/// Nothing scrolls here, so the centring is done at once and both callbacks run right away.
	/// </summary>
	public void CenterOn(Transform target)
	{
		_centered = target != null ? target.gameObject : null;
		if (onCenter != null)
			onCenter(_centered);
		if (onFinished != null)
			onFinished();
	}
}
