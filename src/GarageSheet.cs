using UnityEngine;

/// <summary>
/// Garage hub. Shows the chosen vehicle at SpawnPoint with its paint, wheels and accessories, hands
/// its VehicleInputManager to the customising sheets and fills the LCD panels.
/// </summary>
public class GarageSheet : SSMenuSheet
{
	public Transform SpawnPoint;
	public LCDVehicle VehicleLCD;
	public LCDUpgrade UpgradeLCD;

	public MenuSheet Vehicles;
	public CameraPathAnimator VehiclesAnim;
	public PaintsSheet Paints;
	public CameraPathAnimator PaintsAnim;
	public WheelsSheet Wheels;
	public CameraPathAnimator WheelsAnim;
	public AccessoriesSheet Accessories;
	public CameraPathAnimator AccessoriesAnim;
	public AccessorySheet Accessory;
	public MenuSheet Pump;
	public CameraPathAnimator PumpAnim;

	private GameObject _vehicle;
	private int _vehicleId = -1;
	private VehicleInputManager _vim;

	public VehicleInputManager VIM { get { return _vim; } }

	public override void ActivateSheet()
	{
		base.ActivateSheet();

		// Browsing may have left an unowned vehicle, paint or wheel on show.
		SpawnVehicle(_local.VehicleID);
	}

	public void SpawnVehicle(int vehicleId)
	{
		if (_vim && vehicleId == _vehicleId)
		{
			ResetProperties();
			return;
		}

		if (_vehicle)
			Destroy(_vehicle);
		_vehicle = null;
		_vim = null;
		_vehicleId = vehicleId;

		VehicleProperties vp = _data.GetVehicle(vehicleId);
		if (vp && vp.Prefab)
		{
			_vehicle = Instantiate(vp.Prefab, SpawnPoint.position, SpawnPoint.rotation);
			_vim = _vehicle.GetComponentInChildren<VehicleInputManager>(true);
			// A display model: no driving, no physics.
			_vim.enabled = false;
			Rigidbody rb = _vim.GetComponent<Rigidbody>();
			if (rb)
				rb.isKinematic = true;
			_vehicle.SetActive(true);
		}

		Paints.VIM = _vim;
		Wheels.VIM = _vim;
		Accessory.VIM = _vim;
		Accessories.VIM = _vim;
		ResetProperties();
	}

	/// <summary>
	/// Re-applies the vehicle's active paint, wheels, accessories and dirt, e.g. after active items
	/// were reset to defaults.
	/// </summary>
	public void ResetProperties()
	{
		VehicleProperties vp = _data.GetVehicle(_vehicleId);
		if (_vim && vp)
		{
			_vim.SetProperties(vp, false);
			_vim.Dirt = vp.Dirt;
		}
		UpdateLCDs();
	}

	public void WashVehicle()
	{
		VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
		if (vp)
			vp.Dirt = 1f;
		if (_vim && _vehicleId == _local.VehicleID)
			_vim.Dirt = 1f;
	}

	public void OnVehicles() { Open(Vehicles, VehiclesAnim); }
	public void OnPaints() { Open(Paints, PaintsAnim); }
	public void OnWheels() { Open(Wheels, WheelsAnim); }
	public void OnAccessories() { Open(Accessories, AccessoriesAnim); }
	public void OnPump() { Open(Pump, PumpAnim); }

	void Open(MenuSheet sheet, CameraPathAnimator anim)
	{
		if (_manager.ActivateSheet(sheet, false, anim.animationDuration))
			anim.PlayForward();
	}

	void UpdateLCDs()
	{
		VehicleProperties vp = _data.GetVehicle(_vehicleId);
		if (VehicleLCD)
			VehicleLCD.SetVehicle(vp, _vim ? _vim.GetComponent<Drivetrain>() : null);

		if (UpgradeLCD)
		{
			// Shows the last upgrade in effect, or clears the panel.
			UpgradeProperties shown = null;
			if (vp)
			{
				foreach (UpgradeProperties up in vp.Upgrades)
				{
					if (vp.IsUpgradeEnabled(up))
						shown = up;
				}
			}
			UpgradeLCD.Set(shown, vp);
		}
	}
}
