using UnityEngine;

/// <summary>
/// Weather and time of day of the open world. The day runs from 0 (midnight) through 0.5 (noon)
/// to 1 in DayLength seconds and turns the sun; rain starts and stops at random intervals while
/// CanRain, and every change is reported through RainCallback as object[]{raining, visible},
/// where visible is false while the player is not outside.
/// </summary>
public class IWClimate : MonoBehaviour
{
	public Light Sun;
	public float DayLength = 1200f;
	public bool CanRain = true;
	public float MinRainInterval = 120f;
	public float MaxRainInterval = 600f;

	private static IWClimate _instance;
	private float _time = 0.5f;
	private bool _snow;
	private bool _outside = true;
	private bool _raining;
	private float _nextRainSwitch;
	private IWMaterialSwap[] _swaps;
	private SSTools.CallbackArg _rainCallback;

	/// <summary>
	/// A day this long or longer keeps the time of day still.
	/// </summary>
	const float StoppedDayLength = 100000f;

	public static IWClimate Instance { get { return _instance; } }

	public SSTools.CallbackArg RainCallback { get { return _rainCallback; } set { _rainCallback = value; } }

	public bool Night { get { return _time < 0.25f || _time >= 0.75f; } }
	public bool Snow { get { return _snow; } }
	public bool Outside { get { return _outside; } }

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
		if (DayLength > 0f && DayLength < StoppedDayLength)
		{
			SetTime(_time + Time.deltaTime / DayLength);
		}

		if (_raining && !CanRain)
		{
			SetRain(false);
		}
		if (_nextRainSwitch <= 0f)
		{
			_nextRainSwitch = Time.time + Random.Range(MinRainInterval, MaxRainInterval);
		}
		else if (_nextRainSwitch < Time.time)
		{
			_nextRainSwitch = 0f;
			if (_raining || CanRain)
				SwitchRain();
		}
	}

	/// <summary>
	/// Sets the time of day as a fraction of the day; 0.5 is noon, 0 midnight.
	/// </summary>
	public void SetTime(float dayFraction)
	{
		bool night = Night;
		_time = dayFraction - Mathf.Floor(dayFraction);
		if (night != Night)
			Debug.Log(Night ? "Night falls" : "Day breaks");
		if (Sun)
		{
			// The sun rises at 0.25, stands overhead at noon and sets at 0.75.
			Sun.transform.localRotation = Quaternion.Euler(_time * 360f - 90f, 0f, 0f);
			Sun.enabled = !Night;
		}
	}

	/// <summary>
	/// The map's climate: snow, and whether the player is outside (rain is hidden inside).
	/// </summary>
	public void SetState(bool snow, bool outside)
	{
		_snow = snow;
		bool changed = _outside != outside;
		_outside = outside;
		ApplyMaterials();
		if (_raining && changed)
			ReportRain();
	}

	public void SwitchRain()
	{
		SetRain(!_raining);
	}

	/// <summary>
	/// Takes over the level's swapped materials so they follow the climate.
	/// </summary>
	public void UpdateMaterials(IWMaterialSwap[] swaps)
	{
		_swaps = swaps;
		ApplyMaterials();
	}

	private void SetRain(bool rain)
	{
		_raining = rain;
		Debug.Log(rain ? "Rain starts" : "Rain stops");
		ApplyMaterials();
		ReportRain();
	}

	private void ReportRain()
	{
		if (_rainCallback != null)
			_rainCallback(new object[] { _raining, _outside });
	}

	private void ApplyMaterials()
	{
		if (_swaps == null)
			return;
		foreach (IWMaterialSwap ms in _swaps)
		{
			if (ms.Base)
			{
				ms.Base.SetFloat("_Snow", _snow ? 1f : 0f);
				ms.Base.SetFloat("_Wet", _raining ? 1f : 0f);
			}
		}
	}
}
