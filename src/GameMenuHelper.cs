/*
 * Holds references to the in-game menu's widgets and buttons, which other code reaches through the
 * static Instance. Awake empties the click handlers of five buttons and records this object, so a
 * later Awake replaces the instance.
 */
using UnityEngine;

public class GameMenuHelper : MonoBehaviour {

	public UIWidget UIBase;
	public UIButton ExitButton;
	public UIButton QuitYes;
	public UIButton QuitNo;
	public UIButton HelpButton;
	public UIButton DriverCamera;
	public UIButton DevCompleteMission;
	public GameObject QuitConfirm;
	public UILabel CameraName;
	public UIButton Headlights;
	public UIButton GPS;
	public UIButton MinimapBtn;
	public UILabel Debug;
	public UILabel RouteDistance;
	public UILabel Funds;
	public UISprite Fuel;
	public UIButton FuelBtn;
	public BuyFuelUI BuyFuel;
	public HelpUI Help;
	public RewardUI Reward;
	public GameObject Network;
	public UIButton CruiseControl;
	public UIButton Wipers;
	public UIButton HeadlightBeam;
	public UIButton TollBtn;
	public TollUI Toll;
	public UILabel Speed;
	public UIButton CarwashBtn;
	public CarwashUI Carwash;
	public UILabel WaterAmount;
	public SimpleGPSUI SimpleGPS;
	public UIButton FireBtn;
	public FireUI Fire;
	public UIButton HydrantBtn;
	public UIButton BeaconsBtn;
	public UIButton DepotBtn;
	public TweenScale TWFunds;
	public TweenScale TWWater;
	public GameObject ParkingBrakeParent;
	public UIButton ParkingBrake;
	public UIButton AdjustSeatBtn;
	public AdjustSeatUI AdjustSeat;

	static GameMenuHelper _instance;

	void Awake() {
		// Clearing here removes whatever handlers these buttons were set up with, so each starts
		// with none until code adds its own.
		ExitButton.onClick.Clear();
		QuitNo.onClick.Clear();
		QuitYes.onClick.Clear();
		DriverCamera.onClick.Clear();
		DevCompleteMission.onClick.Clear();
		_instance = this;
	}

	public static GameMenuHelper Instance {
		get { return _instance; }
	}

}
