/*
 * Options page that loads saved settings from _local into sliders and toggles on activation and
 * writes each user change back to _local. Each change marks the page as changed. On leaving, it
 * applies the quality level and saves, but only if something changed. The effects volume goes to
 * an AudioMixer parameter in decibels, once on the first Update with _local set and then on each
 * slider change. The Development panel is shown only when Globals.Beta is set.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

public class OptionsSheet : MenuSheet
{
  bool isSet = false;
  public AudioMixer mixer;
	public UISlider Music;
  public UISlider SoundFx;
  public UIToggle[] PlayerInput;
  public UIToggle[] Quality;
  public UIToggle[] Gearbox;
  public GameObject Development;
  public Color SelectedColor;
  public Color DeSelectedColor;
  public DepotConfigurator DepConf;
  public UIToggle Traffic;
	bool _changed = false;
  AudioSource _menuAudio;
  global::Quality _quality;

  protected override void Start()
  {
    base.Start();
    Development.SetActive(Globals.Beta);
  }

  protected override void Update()
  {
    base.Update();
    // Runs once, on the first frame _local exists, so the mixer picks up the saved effects volume.
    if (isSet == false && _local != null)
    {
      isSet = true;
      mixer.SetFloat("Sound", LinearToDb(_local.SoundFxVolume));
    }
  }

	public override void ActivateSheet()
	{
		base.ActivateSheet();

    Music.value = _local.MusicVolume;
    SoundFx.value = _local.SoundFxVolume;
    PlayerInput[(int)_local.InputMode].value = true;
    Quality[(int)_local.GameQuality].value = true;
    // eNone selects the first gearbox toggle; other values index Gearbox by their enum number.
    if (_local.Gearbox == GearboxType.eNone) {
      Gearbox[0].value = true;
    }  else {
      Gearbox[(int)_local.Gearbox].value = true;
    }
    _quality = _local.GameQuality;

    // The Traffic toggle is inverted: checked means traffic off.
    Traffic.value = !_local.Traffic;
  }

  public override void OnPrevButton()
  {
    base.OnPrevButton();
    if (_changed) {
      if (_quality != _local.GameQuality) {
        // eLow maps to quality level 0 and any other quality to 1; passing true applies expensive
        // changes at once.
        int idx = _local.GameQuality == global::Quality.eLow ? 0 : 1;
        QualitySettings.SetQualityLevel(idx, true);
      }

      TweenVolume tw = GetMenuAudio().GetComponent<TweenVolume>();
      if (tw) {
        // Later fades of the menu music start from the chosen level.
        tw.from = _local.MusicVolume;
      }

      _local.Save(_data);
    }
  }

  static private float LinearToDb(float linearVal) 
  {
    // Log10(0) is negative infinity, so silence maps to -80 dB; 0.5 gives about -6 dB and 1 gives
    // 0 dB.
    if (linearVal == 0)
    {
      return -80;
    }
    
    return Mathf.Log10 (linearVal) * 20;
  }

  public void OnMusicVolumeChanged()
  {
    if (_sheetVisible) {
      _changed = true;
      _local.MusicVolume = UIProgressBar.current.value;
      GetMenuAudio().volume = _local.MusicVolume;
    }
  }

  public void OnSoundFXVolumeChanged()
  { 
    if (_sheetVisible) {
      _changed = true;
      _local.SoundFxVolume = UIProgressBar.current.value;
      DepConf.SetSoundVolume(_local.SoundFxVolume);
			mixer.SetFloat("Sound", LinearToDb(UIProgressBar.current.value));
    }
  }

  public void OnPlayerInputChanged()
  {
    if (!_sheetVisible) {
      return;
    }

    UIToggle tog = UIToggle.current;
    WidgetHelper wh = tog.GetComponent<WidgetHelper>();
    // An unchecked toggle only changes colour, and only the newly checked one writes the setting.
    wh.Widgets[0].color = tog.value ? SelectedColor : DeSelectedColor;

    if (tog.value) {
      Tag tag = tog.GetComponent<Tag>();
      // The toggle's Tag holds the enum value in IntValue and the notification text in
      // StringValue.
      _local.InputMode = (InputMode)tag.IntValue;
      _manager.Notification.Add(tag.StringValue, false);
      _changed = true;
    }
  }

  public void OnGameQualityChanged()
  {
    if (!_sheetVisible) {
      return;
    }

    UIToggle tog = UIToggle.current;
    WidgetHelper wh = tog.GetComponent<WidgetHelper>();
    wh.Widgets[0].color = tog.value ? SelectedColor : DeSelectedColor;
    
    if (tog.value) {
      Tag tag = tog.GetComponent<Tag>();
      _local.GameQuality = (global::Quality)tag.IntValue;
      _manager.Notification.Add(tag.StringValue, false);
      _changed = true;
    }
  }

  public void OnGearboxChanged()
  {
    if (!_sheetVisible) {
      return;
    }

    UIToggle tog = UIToggle.current;
    WidgetHelper wh = tog.GetComponent<WidgetHelper>();
    wh.Widgets[0].color = tog.value ? SelectedColor : DeSelectedColor;
    
    if (tog.value) {
      Tag tag = tog.GetComponent<Tag>();
      _local.Gearbox = (GearboxType)tag.IntValue;
      _manager.Notification.Add(tag.StringValue, false);
      _changed = true;
    }
  }

  AudioSource GetMenuAudio()
  {
    if (_menuAudio == null) {
      // Found by name on first use and cached.
      _menuAudio = GameObject.Find("_GameManager_").GetComponent<AudioSource>();
    }
    return _menuAudio;
  }

  public void OnTrafficChanged()
  {
    if (!_sheetVisible) {
      return;
    }

    UIToggle tog = UIToggle.current;
    WidgetHelper wh = tog.GetComponent<WidgetHelper>();
    wh.Widgets[0].color = tog.value ? SelectedColor : DeSelectedColor;

    _changed = true;
    _local.Traffic = !tog.value;
    if (_local.Traffic) {
      _manager.Notification.Add(LocalizationManager.instance.localizationMap["Traffic 'On'"], false);
    } else {
      _manager.Notification.Add(LocalizationManager.instance.localizationMap["Traffic 'Off'"], false);
    } 
  }

  public void AddFires()
  {
    Dictionary<string, object> param = new Dictionary<string, object>();
    param.Add("vid", _local.VehicleID);
    // The request sends the current vehicle ID, a fires count of 0 and funds of 5000;
    // DevFireCallback applies whatever the server returns.
    param.Add("fires", 0);
    param.Add("funds", 5000);
    _api.SendRequest("/devadd/", param, DevFireCallback, null);
  }

  void DevFireCallback(APIResponse r)
  {
    if (r.IsResponseSuccess()) {
      int fires = SSTools.GetDictInt("fires", r.Dict);
      int total_fires = SSTools.GetDictInt("total_fires", r.Dict);
      VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
      // The gain shown is the returned count minus the stored one, so 12 over 10 shows "+2";
      // _changed makes leaving the sheet save the new values.
      _manager.Notification.Add("+" + (fires - vp.Fires).ToString() + LocalizationManager.instance.localizationMap[" fires added!"], true);
      vp.Fires = fires;
      _local.Fires = total_fires;
      _local.Funds = SSTools.GetDictInt("funds", r.Dict);
      _changed = true;
    }
  }
}
