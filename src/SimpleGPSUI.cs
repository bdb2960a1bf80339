/*
 * Pause-screen navigator that lists up to FireEmergencies.Length active fires alongside fuel and
 * depot options. Show fills the buttons, fades the panel in, freezes time and audio, disables the
 * vehicle camera script and hides the ad banner. Each navigation handler passes the choice to the
 * game manager and then calls OnCancel. OnCancel stops the refresh timer and re-enables the
 * camera, and after the fade-out it hides the panel and restores time, audio and the banner. _done
 * lets only the first choice count until Show runs again.
 */
using UnityEngine;
using System.Collections.Generic;

public class SimpleGPSUI : MonoBehaviour
{
	public UIButton[] FireEmergencies;
	public UILabel NewItems;
	
	protected IWGameManager _ggm;
	protected bool _done;
	protected vp_Timer _timer;

	protected IWGameManager GGM
	{
		get
		{
			if(_ggm == null)
				_ggm = GameManager.Instance() as IWGameManager;

			return _ggm;
		}
	}

	public void OnNavigateFuel()
	{
		// Ignores clicks after a choice is made, while the panel is still fading out.
		if(_done == true)
			return;
		
		_ggm.OnNavigateToFuel();
		OnCancel();
	}

	public void OnNavigateDepot()
	{
		if(_done == true)
			return;
		
		_ggm.OnNavigateToDepot();
		OnCancel();
	}

	public void OnNavigateFire()
	{
		if(_done == true)
			return;
		 
		// The clicked button's Tag carries the FireObjectData that Show stored on it.
		Tag tag = UIButton.current.GetComponent<Tag>();
		_ggm.OnNavigateToFire(tag.ObjectValue as FireObjectData);
		OnCancel();
	}

	public void OnCancel()
	{
		_done = true;
		
		if(_timer)
		{
			_timer.Cancel();
			_timer = null;
		}

		VehicleInputManager manager = _ggm.LocalVehicle.GetComponent<VehicleInputManager>();
		if(manager)
			manager.CameraScript.enabled = true;

		TweenAlpha tween = GetComponent<TweenAlpha>();
		// The restore steps run from the tween's finish callback, so the panel finishes fading out
		// before the game resumes.
		tween.SetOnFinished(delegate ()
		{
			gameObject.SetActive(false);

			Time.timeScale = 1.0f;
			AudioListener.pause = false;
			
			if (_ggm.Local.IsAds())
				_ggm.Local.Ads.ShowBanner(true);

		});

		tween.PlayReverse();
	}

	public void Show(FireObjectData[] fires, int newitems)
	{
		_done = false;

		VehicleInputManager manager = GGM.VIM;
		if(manager)
			manager.CameraScript.enabled = false;

		for(int i = 0; i < FireEmergencies.Length; i++)
		{
			// Buttons past the end of fires are disabled and cleared, e.g. three buttons and one
			// fire leave two buttons empty.
			FireEmergencies[i].isEnabled = (i < fires.Length);
			
			Tag tag = FireEmergencies[i].GetComponent<Tag>();

			if(i < fires.Length)
			{
				FireObjectData f = fires[i];

				tag.ObjectValue = fires[i];
				WidgetHelper helper = FireEmergencies[i].GetComponent<WidgetHelper>();
				// Widgets is expected to hold the label at index 0 and the icon sprite at index 1.
				UILabel label = helper.Widgets[0] as UILabel;
				UISprite sprite = helper.Widgets[1] as UISprite;

				label.text = GetLocaliziedName(f.Name) + ", " + f.LastGPSDistance + LocalizationManager.instance.localizationMap[" km"];

				if(f.Category == (int)FireCategory.eSimple)
				{
					sprite.spriteName = "Fire_1_ico";
					label.color = SSTools.darkgreen;

				}
				else if(f.Category == (int)FireCategory.eNormal)
				{
					sprite.spriteName = "Fire_2_ico";
					label.color = SSTools.orange;

				}
				else if(f.Category == (int)FireCategory.eDifficult)
				{
					sprite.spriteName = "Fire_3_ico";
					label.color = Color.red;
				}
				else
				{
					// Unrecognised categories fall back to the normal-fire icon and color.
					sprite.spriteName = "Fire_2_ico";
					label.color = SSTools.orange;
				}
			}
			else
			{
				tag.ObjectValue = null;
				WidgetHelper helper = FireEmergencies[i].GetComponent<WidgetHelper>();
				UILabel label = helper.Widgets[0] as UILabel;
				UISprite sprite = helper.Widgets[1] as UISprite;
				label.text = string.Empty;
				sprite.spriteName = "Empty";
			}
		}

		NewItems.gameObject.SetActive(newitems > 0);
        // NGUI color markup shows the count in red and the rest of the message in orange.
        NewItems.text = "[ff0000]" + newitems + "[-] " + "[" + NGUIText.EncodeColor32(SSTools.orange) + "] "+LocalizationManager.instance.localizationMap["new item"] + (newitems <= 1 ? string.Empty : string.Empty) + LocalizationManager.instance.localizationMap[" available!"] +"[-]";
		
		gameObject.SetActive(true);
		
		TweenAlpha tween = GetComponent<TweenAlpha>();
		// Clearing first drops the hide callback left by a previous OnCancel, which would
		// otherwise fire when this fade-in finishes.
		tween.onFinished.Clear();
		tween.ResetToBeginning();
		tween.PlayForward();

		Time.timeScale = 0.0f;
		AudioListener.pause = true;

		if (_ggm.Local.IsAds())
			_ggm.Local.Ads.ShowBanner(false);
	}

        static Dictionary<string, int> em;
	
	
	/// <summary>
	/// Returns a localized name for a fixed set of English place and vehicle names, and returns any
	/// other name unchanged.
	/// </summary>
	public static string GetLocaliziedName(string en)
	{
        string zh = en;
        switch (en)
        {
            case "Junkpile":
                zh = "垃圾堆";
                break;
            case "Garage":
                zh = "车库";
                break;
            case "Trashcan":
                zh = "垃圾箱";
                break;
            case "Apartment Building":
                zh = "公寓楼";
                break;
            case "Dormitory":
                zh = "宿舍";
                break;
            case "Hostel":
                zh = "旅馆";
                break;
            case "Office Building":
                zh = "办公楼";
                break;
            case "Hatchback":
                zh = "翻斗车";
                break;
            case "Hotel":
                zh = "旅馆";
                break;
            default:
                break;
        }
        return zh;
	}
	
	private void UpdateTime()
	{
		// Reschedules itself every second and keeps the handle in _timer so OnCancel can stop the
		// chain.
		_timer = vp_Timer.In(1.0f, UpdateTime);
		
		for(int i = 0; i < FireEmergencies.Length; i++)
		{
			Tag tag = FireEmergencies[i].GetComponent<Tag>();
			if(tag.ObjectValue != null)
			{
				FireObjectData f = tag.ObjectValue as FireObjectData;
				WidgetHelper helper = FireEmergencies[i].GetComponent<WidgetHelper>();
				UILabel label = helper.Widgets[0] as UILabel;
				UISprite sprite = helper.Widgets[1] as UISprite;

				// Appends the remaining time, FireTime minus the current seconds, to each filled
				// button.
				label.text = f.Name + ", " + f.LastGPSDistance + " km, " + SSTools.FormatTime(f.FireTime - SSTools.Seconds());
			}
		}
	}
}
