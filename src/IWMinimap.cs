using UnityEngine;

/// <summary>
/// The driving minimap. Once the world map is loaded it prepares the map's cells a few per frame
/// (Progress in percent) and is then ready; its view can be shown or hidden, and its map moves
/// with the world when the world origin shifts.
/// </summary>
public class IWMinimap : MonoBehaviour
{
	public GameObject View;
	public Transform Map;
	public int CellsPerFrame = 50;

	private static IWMinimap _instance;
	private int _prepared;
	private int _total = -1;

	public static IWMinimap Instance { get { return _instance; } }

	public int Progress { get { return _total > 0 ? _prepared * 100 / _total : 0; } }

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	void Update()
	{
		IWManager iw = IWManager.Instance;
		if (iw == null || iw.Cells.Count == 0)
			return;
		_total = iw.Cells.Count;
		_prepared = Mathf.Min(_prepared + CellsPerFrame, _total);
	}

	public bool IsReady()
	{
		return _total > 0 && _prepared >= _total;
	}

	public void SetMapShift(Vector3 shift)
	{
		if (Map)
			Map.position += shift;
	}

	public void Show(bool show)
	{
		if (View)
			View.SetActive(show);
	}

	public bool IsVisible()
	{
		return View && View.activeSelf;
	}
}
