using System;

/// <summary>
/// A destination slot of a cell prefab (fire site, depot, fuel station...). The map binds one of
/// the cell's placed assets to it when the cell is loaded.
/// </summary>
[Serializable]
public class IWDestination
{
	public IWDestinationType Type;
	/// <summary>
	/// The sides of the cell from which the destination is reached.
	/// </summary>
	public IWDirection AccessFrom;

	private IWAsset _asset;

	public IWAsset Asset { get { return _asset; } set { _asset = value; } }
}
