// Stand-in for the vehicle physics package: engine, clutch and gearbox turning pedal input into wheel force, burning fuel.
using UnityEngine;

public class Drivetrain : MonoBehaviour
{
	// Reverse ratios (negative) first, then neutral (0), then the forward gears.
	public float[] gearRatios = { -4f, 0f, 5f, 3f, 2f, 1.4f, 1f };
	public float finalDriveRatio = 4f;
	public float wheelRadius = 0.5f;
	public float minRPM = 800f;
	public float maxRPM = 3000f;
	public float shiftUpRPM = 2400f;
	public float shiftDownRPM = 1200f;
	public float shiftTime = 0.5f;
	public float engineFriction = 0.05f;
	public float fuelConsumptionAtConstantSpeed = 30f;
	public bool automatic = true;
	public bool autoReverse = true;
	public bool shifter;
	public FuelTank[] fuelTanks;
	public TorqueCurveData[] torqueCurve;

	public int gear;
	public int first;
	public int neutral;
	public int firstReverse;
	public float rpm;
	public float velo;
	public float idleThrottle;
	public bool burnClutch;
	public bool grindGears;

	private float _torqueFactor = 1f;
	private float _maxTorque;
	private float _shiftEnd;

	public float FakeVeloKmh { get { return velo * 3.6f; } }

	void Awake()
	{
		if (fuelTanks == null || fuelTanks.Length == 0)
			fuelTanks = GetComponents<FuelTank>();
		FindGears();
		gear = neutral;
	}

	public void SetTorqueCurve(TorqueCurveData[] curve, bool recalc)
	{
		torqueCurve = curve;
		if (recalc)
			CalcValues(_torqueFactor, true);
	}

	public void SetGearRatios(float[] ratios, float finalDrive)
	{
		gearRatios = (float[])ratios.Clone();
		finalDriveRatio = finalDrive;
		FindGears();
		gear = Mathf.Clamp(gear, 0, gearRatios.Length - 1);
	}

	public void CalcValues(float externalFactor, bool setMaxPower)
	{
		_torqueFactor = externalFactor;
		if (torqueCurve == null || torqueCurve.Length == 0)
			return;

		maxRPM = torqueCurve[torqueCurve.Length - 1].rpm;
		int torque, power, atRpm;
		EngineData.GetMaxTorque(torqueCurve, out torque, out atRpm);
		_maxTorque = torque;
		EngineData.GetMaxPower(torqueCurve, out power, out atRpm);
		shiftUpRPM = Mathf.Min(atRpm, maxRPM * 0.95f);
		shiftDownRPM = Mathf.Max(minRPM * 1.1f, shiftUpRPM * 0.45f);
	}

	// The throttle that just holds the engine at idle against its own friction.
	public void CalcIdleThrottle()
	{
		float t = EngineTorque(minRPM);
		idleThrottle = t > 0 ? Mathf.Clamp01(Friction(minRPM) / t) : 0;
	}

	public void Shift(int newGear)
	{
		newGear = Mathf.Clamp(newGear, 0, gearRatios.Length - 1);
		if (newGear == gear)
			return;
		gear = newGear;
		_shiftEnd = Time.time + shiftTime;
	}

	// Force at the tyres along the car's forward axis for this step; also updates rpm, clutch state and fuel.
	public float CalcDriveForce(float speed, float accel, float dt)
	{
		bool running = HasFuel();
		float load = running ? Mathf.Max(Mathf.Clamp01(accel), idleThrottle) : 0;
		float ratio = (Time.time < _shiftEnd || gear == neutral) ? 0 : gearRatios[gear] * finalDriveRatio;
		float wheelRpm = speed / wheelRadius * 60f / (2f * Mathf.PI) * ratio;
		float force = 0;
		burnClutch = false;

		if (ratio == 0)
		{
			rpm = Mathf.MoveTowards(rpm, running ? Mathf.Lerp(minRPM, maxRPM, Mathf.Clamp01(accel)) : 0, 5000f * dt);
		}
		else if (wheelRpm < minRPM)
		{
			// The clutch slips to keep the engine turning; starting in a high gear keeps it slipping.
			rpm = running ? Mathf.Lerp(minRPM, (minRPM + maxRPM) * 0.5f, Mathf.Clamp01(accel)) : 0;
			burnClutch = running && accel > 0.5f;
			force = running ? EngineTorque(rpm) * Mathf.Clamp01(accel) * ratio / wheelRadius : 0;
		}
		else
		{
			rpm = wheelRpm;
			float torque = (running && rpm < maxRPM) ? EngineTorque(rpm) * Mathf.Clamp01(accel) : 0;
			force = (torque - Friction(rpm)) * ratio / wheelRadius;
		}

		if (automatic && Time.time >= _shiftEnd && gear >= first)
		{
			if (wheelRpm > shiftUpRPM && gear < gearRatios.Length - 1)
				Shift(gear + 1);
			else if (wheelRpm < shiftDownRPM && gear > first)
				Shift(gear - 1);
		}

		if (running)
			BurnFuel(fuelConsumptionAtConstantSpeed * 1e-5f * Mathf.Max(velo, 2f) * (0.5f + load) * dt);
		return force;
	}

	private void FindGears()
	{
		neutral = 0;
		for (int i = 0; i < gearRatios.Length; i++)
			if (gearRatios[i] == 0)
			{
				neutral = i;
				break;
			}
		first = neutral + 1;
		firstReverse = neutral - 1;
	}

	private float EngineTorque(float atRpm)
	{
		return TorqueCurveData.Interpolate(torqueCurve, atRpm) * _torqueFactor;
	}

	private float Friction(float atRpm)
	{
		return engineFriction * _maxTorque * atRpm / 1000f;
	}

	private bool HasFuel()
	{
		if (fuelTanks == null || fuelTanks.Length == 0)
			return true;
		foreach (FuelTank t in fuelTanks)
			if (t.currentFuel > 0)
				return true;
		return false;
	}

	private void BurnFuel(float litres)
	{
		if (fuelTanks == null)
			return;
		foreach (FuelTank t in fuelTanks)
			if (t.currentFuel > 0)
			{
				float used = Mathf.Min(litres, t.currentFuel);
				t.currentFuel -= used;
				t.FuelConsumed += used;
				return;
			}
	}
}
