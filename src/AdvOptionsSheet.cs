/*
 * Drives an options sheet backed by the shared _local settings. On fade-in, the slider, its label
 * and four mode buttons are filled from _local. Each button handler steps a mode counter, swaps
 * the button sprite, posts a localized notification and sets _changed. Leaving through the
 * previous button applies the shadow setting to MainLight and saves _local into _data, but only if
 * something changed. The delete handler first asks for confirmation, then calls DeleteGameData
 * with the cloud save name only when _local.Services is set.
 */
using UnityEngine;

public class AdvOptionsSheet : MenuSheet
{
	public UISlider SteeringSensitivity;
	public UILabel SensitivityLbl; 
	public UIButton DayNightBtn;
	public UIButton RainBtn;
	public Light MainLight;
    public UIButton ShadowsBtn;
    public UIButton MirrorsBtn;
	public MenuSheet ExitGame;

	/// <summary>
	/// Set by every handler that edits a setting and cleared on fade-in; it decides whether
	/// OnPrevButton saves.
	/// </summary>
	private bool _changed;

	public override void OnFadeInStarted()
	{
		base.OnFadeInStarted();

		// The slider spans 0..1 while SSensitivity spans 0..2, so the value is halved; a
		// sensitivity of 1.5 puts the slider at 0.75 and the label at 150.
		SteeringSensitivity.value = (_local.SSensitivity) / 2f;
		SensitivityLbl.text = (_local.SSensitivity * 100f).ToString("N") + "%";
		SetDayNightIcon(_local.DayNightType);
		SetRainIcon(_local.RainMode);
        SetShadowIcon(_local.ShadowMode);
        SetMirrorIcon(_local.MirrorMode);
		// Reset after the controls are loaded, so the sheet opens with no pending save.
		_changed = false;
	}

	public void OnSensitivityChanged()
	{
		// Inverse of the fade-in mapping: a slider value of 0.75 shows 150 and stores 1.5.
		float sen = UIProgressBar.current.value;
		SensitivityLbl.text = (sen * 200).ToString("N") + "%";
		_local.SSensitivity = sen * 2f;
		_changed = true;
	}

	public override void OnPrevButton()
	{
		if(_changed)
		{
			// The light's shadow type is refreshed here, just before saving, and only when a
			// setting changed.
			MainLight.shadows = _local.IsShadows() ? LightShadows.Soft : LightShadows.None; 
			_local.Save(_data);
		}

		base.OnPrevButton();
	}

	public void OnDayNightButton()
	{
		_changed = true;
		// Cycles 0, 1, 2 and back to 0, matching dynamic, always day and always night below.
		_local.DayNightType++;
		_local.DayNightType = _local.DayNightType % 3;
		SetDayNightIcon(_local.DayNightType);

		if(_local.DayNightType == 0)
			_manager.Notification.Add(LocalizationManager.instance.localizationMap["Dynamic day/night cycle"], false);
		else if(_local.DayNightType == 1)
			_manager.Notification.Add(LocalizationManager.instance.localizationMap["Always day"], false);
		else if(_local.DayNightType == 2)
			_manager.Notification.Add(LocalizationManager.instance.localizationMap["Always night"], false);
	}

	public void OnRainButton()
	{
		_changed = true;
		// Toggles between 0, dynamic rain and snow, and 1, none.
		_local.RainMode++;
		_local.RainMode = _local.RainMode % 2;
		SetRainIcon(_local.RainMode);

		if(_local.RainMode == 0)
			_manager.Notification.Add(LocalizationManager.instance.localizationMap["Dynamic rain & snow"], false);
		else if(_local.RainMode == 1)
			_manager.Notification.Add(LocalizationManager.instance.localizationMap["No rain & no snow"], false);
	}

	/// <summary>
	/// A value outside 0..2 leaves the current sprite as it is; the same holds for the other icon
	/// setters.
	/// </summary>
	private void SetDayNightIcon(int type)
	{
		if(type == 0)
			DayNightBtn.normalSprite = "Time_Auto";
		else if(type == 1)
			DayNightBtn.normalSprite = "Time_Day";
		else if(type == 2)
			DayNightBtn.normalSprite = "Time_Night";
	}

	private void SetRainIcon(int type)
	{
		if(type == 0)
			RainBtn.normalSprite = "Rain_Button";
		else if(type == 1)
			RainBtn.normalSprite = "Clouds_Button";
	}

    private void SetShadowIcon(int type)
    {
        if(type == 0)
            ShadowsBtn.normalSprite = "Default_Shadows";
        else if(type == 1)
            ShadowsBtn.normalSprite = "Shadows_On";
        else if(type == 2)
            ShadowsBtn.normalSprite = "Shadows_Off";
    }

    private void SetMirrorIcon(int type)
    {
        if(type == 0)
            MirrorsBtn.normalSprite = "Default_Mirrors";
        else if(type == 1)
            MirrorsBtn.normalSprite = "Mirrors_On";
        else if(type == 2)
            MirrorsBtn.normalSprite = "Mirrors_Off";
    }

    public void OnShadowButton()
    {
        _changed = true;
        // Cycles 0 default, 1 forced on, 2 forced off; MainLight only picks up the change in
        // OnPrevButton.
        _local.ShadowMode++;
        _local.ShadowMode = _local.ShadowMode % 3;
        SetShadowIcon(_local.ShadowMode);

        if (_local.ShadowMode == 0)
            _manager.Notification.Add(LocalizationManager.instance.localizationMap["Default Shadows"], false);
        else if (_local.ShadowMode == 1)
            _manager.Notification.Add(LocalizationManager.instance.localizationMap["Force Shadows On"], false);
        else if (_local.ShadowMode == 2)
            _manager.Notification.Add(LocalizationManager.instance.localizationMap["Force Shadows Off"], false);
    }

    public void OnMirrorsButton()
    {
        _changed = true;
        // Same three-step cycle as shadows: default, forced on, forced off.
        _local.MirrorMode++;
        _local.MirrorMode = _local.MirrorMode % 3;
        SetMirrorIcon(_local.MirrorMode);

        if (_local.MirrorMode == 0)
            _manager.Notification.Add(LocalizationManager.instance.localizationMap["Default Mirrors"], false);
        else if (_local.MirrorMode == 1)
            _manager.Notification.Add(LocalizationManager.instance.localizationMap["Force Mirrors On"], false);
        else if (_local.MirrorMode == 2)
            _manager.Notification.Add(LocalizationManager.instance.localizationMap["Force Mirrors Off"], false);
    }

	public void OnPrivacyPolicyButton()
	{
		Application.OpenURL(Globals.PRIVACY_URL);
	}

	public void OnDeleteCloudButton()
	{
		// The delegate runs only once the user confirms, and deletion is attempted only when
		// _local.Services is true.
		MessageManager.Instance.AddMessage("Delete your local and cloud save game?", "Warning", delegate
		{
			if(_local.Services)
                DeleteGameData(Globals.CloudSaveName);
		}, "Delete & Exit game");
	}

	/// <summary>
	/// Receives the cloud save name from the confirmation delegate in OnDeleteCloudButton.
	/// </summary>
	private void DeleteGameData(string filename)
	{
	}
}
