using UnityEngine;

/// <summary>
/// Base of every object the world map places in a cell. The manager pools instances per PrefabId,
/// hands the map's custom data to DeSerializeCustom and shows or hides them by draw distance.
/// </summary>
public class IWAsset : MonoBehaviour
{
	public int PrefabId;
	public IWAssetType Type = IWAssetType.Misc;
	public IWDrawDistance DrawDistance = IWDrawDistance.Always;

	private int _idx;
	private Transform _transf;

	/// <summary>
	/// Index of this asset within its cell; the map's "dst" entries refer to it.
	/// </summary>
	public int Idx { get { return _idx; } set { _idx = value; } }

	public Transform Transf
	{
		get
		{
			if (_transf == null)
				_transf = transform;
			return _transf;
		}
	}

	public void Show(bool show)
	{
		if (gameObject.activeSelf != show)
			gameObject.SetActive(show);
	}

	/// <summary>
	/// The asset's own part of the map record, written back by the map editor. Plain assets have
	/// none.
	/// </summary>
	public virtual object SerializeCustom()
	{
		return null;
	}

	/// <summary>
	/// Receives the raw JSON value stored for this asset in the map (a list, a dictionary or null).
	/// </summary>
	public virtual void DeSerializeCustom(object custom)
	{
	}
}
