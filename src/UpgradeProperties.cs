using UnityEngine;

/// <summary>
/// A vehicle upgrade in the catalogue: engine, gearbox and fuel tank changes applied while it is
/// owned and enabled.
/// </summary>
public class UpgradeProperties : MonoBehaviour
{
	public string Name;
	public string IAPId;
	public int Price;
	public int ID = -1;
	public UpgradeProperties DependsOn;
	public EngineData Engine;
	public GearboxData Gearbox;

	/// <summary>
	/// Extra litres of fuel tank.
	/// </summary>
	public float FuelTank;

	private LocalPlayer _local;

	public int UnlockValue
	{
		get { return 0; }
	}

	/// <summary>
	/// ID 0 always counts as owned.
	/// </summary>
	public bool Owned
	{
		get
		{
			if (_local == null)
			{
				_local = LocalPlayer.Instance();
			}
			return ID == 0 || _local.IsItem(ID);
		}
	}
}
