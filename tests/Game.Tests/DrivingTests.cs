/*
 * Drives the truck the way a player does: each test starts a game through Host and feeds Run
 * scripts that press, drag and click named on-screen controls, with wait steps in seconds. It then
 * asserts on the gearbox, speed label, heading, fuel, lights and camera, read from scene objects
 * and UI labels. Tests that keep the directory returned by Start quit through ExitButton and
 * QuitYes, then start again from that directory and check what carried over.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	// Driving the truck in the world with the on-screen controls (or a gamepad), as the player does.
	public class DrivingTests
	{
		static VehicleInputManager Vim => World.VIM;
		static Drivetrain Gearbox => Vim.Drivetrain;
		/// <summary>
		/// Parses the on-screen label, so text that is not a whole number throws a FormatException
		/// and fails the test.
		/// </summary>
		static int Speed => int.Parse(Text("Speed"));
		static float Heading => IWPlayer.Instance.Transf.eulerAngles.y;
		// A turn of the wheel clockwise from its top, past three quarters.
		static readonly string[] TurnRight = { "press Wheel 0 1", "drag Wheel 1 1", "drag Wheel 1 0", "drag Wheel 1 -1", "drag Wheel -1 -1", "drag Wheel -1 0", "drag Wheel -1 1" };

		[Fact]
		public void PedalsAndWheelDriveBrakeAndTurnTheTruck()
		{
			Start();
			Play(false);
			Run("press Accelerator", "wait 4");
			Assert.InRange(Speed, 20, 60);
			// After straight acceleration the truck still holds its starting yaw. A precision of 0
			// compares both values rounded to whole degrees.
			Assert.Equal(270f, Heading, 0);
			Run(TurnRight);
			Run("wait 1", "release Wheel", "release Accelerator");
			// Heading south and turning right is turning west.
			Assert.InRange(Heading, 280f, 360f);
			int fast = Speed;
			Run("press Brake", "wait 1.5");
			// Integer division: from 41 the limit is 20, so braking for 1.5 s must bring the label
			// to 19 or below.
			Assert.True(Speed < fast / 2);
		}

		[Fact]
		public void AGamepadDrivesThroughItsAxes()
		{
			Start();
			Run("gamepad");
			Play(false);
			// Assert.False on a GameObject uses Unity's bool conversion, so this passes when the
			// object is missing or destroyed; with a gamepad the button controls must not exist.
			Assert.False(GameObject.Find("ButtonsInput"));
			Run("axis Vertical 1", "wait 3", "axis Horizontal -1", "wait 1");
			Assert.InRange(Speed, 15, 60);
			// Heading south and turning left is turning east.
			Assert.InRange(Heading, 180f, 260f);
		}

		[Fact]
		public void EachGearboxShiftsThroughItsControls()
		{
			// Automatic: up through the gears by itself, and braking at a standstill reverses.
			Start();
			Play(false);
			Run("press Accelerator", "wait 6");
			// A gear above first after six seconds of throttle shows that the automatic box
			// shifted up by itself.
			Assert.True(Gearbox.gear > Gearbox.first);
			Run("release Accelerator", "press Brake", "wait 5");
			// Five seconds of braking first stops the truck, then holding the brake at a
			// standstill selects reverse.
			Assert.Equal(Gearbox.firstReverse, Gearbox.gear);

			// Manual: the numbered buttons; reverse is refused while rolling, and the 4-speed truck's fifth is switched off.
			Start();
			TrafficOff();
			Run("click Play", "wait 2.5", "click GearboxManual", "click Next", "wait 4");
			// Only the chosen gearbox's panel may be in the scene.
			Assert.True(GameObject.Find("Manual") && !GameObject.Find("SemiAuto"));
			Run("press Accelerator", "wait 2", "click Gear2", "wait 2");
			Assert.Equal(Gearbox.first + 1, Gearbox.gear);
			Run("click GearR", "wait 0.5", "click Gear5", "wait 0.5");
			// Comparing tuples checks two things at once: both refused requests leave the second
			// gear in place, and grindGears is set.
			Assert.Equal((Gearbox.first + 1, true), (Gearbox.gear, Gearbox.grindGears));

			// Semi-automatic: drive and reverse buttons, the drive label following the gear.
			Start();
			TrafficOff();
			Run("click Play", "wait 2.5", "click GearboxSemiAuto", "click Next", "wait 4");
			Run("press Brake", "wait 2", "click SemiautoReverse", "wait 1");
			Assert.Equal(Gearbox.firstReverse, Gearbox.gear);
			Run("release Brake", "click SemiautoDrive", "wait 1", "press Accelerator", "wait 9");
			Assert.True(Gearbox.gear > Gearbox.first);
			// The label counts forward gears from 1: with gear at first + 2 it reads "D3".
			Assert.Equal("D" + (Gearbox.gear - Gearbox.first + 1), Text("SemiautoDrive/Label"));
		}

		[Fact]
		public void DrivingBurnsFuelAndAnEmptyTankStopsTheEngine()
		{
			Start();
			Play(false);
			Run("press Accelerator", "wait 4");
			float fill = GameMenuHelper.Instance.Fuel.fillAmount;
			// After four seconds some fuel is burned, but less than a tenth of the gauge.
			Assert.InRange(fill, 0.9f, 0.9999f);
			// Leaves so little fuel that eight more seconds of throttle empty the tank.
			Vim.FuelTank.currentFuel = 0.05f;
			Run("wait 8");
			Assert.Equal((0f, 0f), (Vim.GetFuelLevel(), GameMenuHelper.Instance.Fuel.fillAmount));
			Run("release Accelerator", "press Brake", "wait 6");
			Assert.Equal("You have no fuel, call for help!", Text("MessageUI/Message"));
		}

		[Fact]
		public void LightsSignalsHornAndBeaconsFollowTheirButtons()
		{
			Start();
			Play(false);
			Run("click Headlights");
			Assert.True(Vim.IsHeadlamps() && GameObject.Find("HeadlightBeam"));
			Run("click HeadlightBeam");
			// After the beam toggle the label reads 高 and the second headlamp object is active
			// instead of the first.
			Assert.Equal(("高", false, true), (Text("HeadlightBeam/Label"), Vim.Headlamps[0].activeSelf, Vim.Headlamps[1].activeSelf));

			TurnSignals signals = Vim.GetComponent<TurnSignals>();
			Run("click DirLeft", "wait 0.5");
			Assert.True(signals.Left);
			Assert.Equal(Color.green, GameObject.Find("DirLeft").GetComponent<UISprite>().color);
			// Steering away and back cancels the signal.
			Run(TurnRight);
			// Still held mid-turn, the signal stays on; it cancels only once the wheel is released
			// and has had time to return.
			Assert.True(signals.Left);
			Run("release Wheel", "wait 3");
			Assert.False(signals.Left);
			// Cancelled by hand mid-turn and set again, the signal stays on.
			Run("click DirLeft");
			Run(TurnRight);
			// The two clicks mid-turn turn the signal off and on again, and that setting survives
			// releasing the wheel.
			Run("wait 0.2", "click DirLeft", "click DirLeft", "wait 0.5", "release Wheel");
			Assert.True(signals.Left);

			Run("press Horn");
			Assert.True(Vim.HornAudio.isPlaying);
			Run("release Horn");
			Assert.False(Vim.HornAudio.isPlaying);

			Run("click BeaconsBtn", "wait 0.5");
			Assert.True(Vim.Beacons.IsActive && Vim.Beacons.BlueLight.intensity > 0.5f);

			Material reverse = Vim.GetComponent<ReverseLights>().ReverseMat;
			float off = reverse.GetFloat("_Intensity");
			Run("press Brake", "wait 3");
			Assert.Equal(Gearbox.firstReverse, Gearbox.gear);
			// The reverse-light shader intensity must rise by at least 1 over its value before
			// reversing.
			Assert.True(reverse.GetFloat("_Intensity") >= off + 1f);
		}

		[Fact]
		public void TheCameraButtonCyclesTheViewsThatFollowTheTruck()
		{
			string dir = Start();
			Play(false);
			Camera cam = World.MainCamera;
			Assert.Equal(("3", true), (Text("CameraName"), cam.GetComponent<CameraSmoothFollow>().enabled));
			Run("press Accelerator", "wait 3");
			Assert.InRange(Vector3.Distance(cam.transform.position, Truck), 8f, 16f);
			Run("click DriverCamera");
			// In the driver view the camera is parented to the truck's own transform.
			Assert.Equal(("1", true, Vim.transform), (Text("CameraName"), cam.GetComponent<CameraFreeView>().enabled, cam.transform.parent));
			Run("wait 1");
			Assert.InRange(Vector3.Distance(cam.transform.position, Truck), 0f, 4f);
			Run("click DriverCamera", "wait 1");
			Assert.Equal(("2", true), (Text("CameraName"), cam.GetComponent<CameraTopFollow>().enabled));
			Assert.InRange(cam.transform.position.y - Truck.y, 25f, 40f);
			// The top view sits 25 to 40 above the truck and within 5 of it horizontally.
			Assert.InRange(Vector3.Distance(new Vector3(cam.transform.position.x, 0f, cam.transform.position.z), new Vector3(Truck.x, 0f, Truck.z)), 0f, 5f);
			Run("click ExitButton", "click QuitYes", "wait 8");
			// The saved value reads 1 while the label reads "2"; after the restart the label "2"
			// shows again.
			Assert.Equal(1, Local.DriveCam);

			Start(dir);
			Play(false);
			Assert.Equal("2", Text("CameraName"));
		}

		[Fact]
		public void TheParkingBrakeHoldsTheTruckAndCruiseControlHoldsTheSpeed()
		{
			Start();
			Play(false);
			Run("wait 2", "click ParkingBrake", "press Accelerator", "wait 3");
			// With the parking brake set, the label turns red and the truck stays at 0 even under
			// throttle.
			Assert.Equal((Color.red, 0), (GameObject.Find("ParkingBrake/Label").GetComponent<UILabel>().color, Speed));
			Run("click ParkingBrake", "wait 5", "release Accelerator");
			Assert.False(GameObject.Find("ParkingBrake"));

			Run("click CruiseControl", "wait 5");
			int held = Speed;
			Assert.InRange(held, 25, 60);
			Assert.Equal(Color.blue, GameObject.Find("CruiseControl").GetComponent<UIButton>().defaultColor);
			Run("wait 3");
			// The accelerator has been released, so the cruise control alone must keep the speed
			// within ±2 for three seconds.
			Assert.InRange(Speed, held - 2, held + 2);
			Run("press Brake", "wait 3");
			// Braking switches cruise control off, and its button colour returns to white.
			Assert.Equal(Color.white, GameObject.Find("CruiseControl").GetComponent<UIButton>().defaultColor);
		}

		[Fact]
		public void TheDistanceDrivenGoesOnTheMileageAndTheDistanceAchievements()
		{
			string dir = Start();
			Play(false);
			Run("press Accelerator", "wait 14", "release Accelerator", "press Brake", "wait 6");
			int driven = Vim.TravelDistance;
			Assert.InRange(driven, 1000, 2000);
			// Progress counts whole kilometres by integer division: 1500 driven gives 1.
			Assert.Equal(driven / 1000, AchievementManager.Instance.GetIntProgress("distance"));
			Run("click ExitButton", "click QuitYes", "wait 8");
			// Allows up to 10 beyond the distance read before quitting, for the truck's last
			// movement before the game closed.
			Assert.InRange(Pumper.Mileage, driven, driven + 10);

			Start(dir);
			Run("click Garage", "wait 2");
			Assert.Equal(driven / 1000 + " km", Text("VehicleLCD/Mileage"));
		}
	}
}
