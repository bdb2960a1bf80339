/*
 * When fade-in starts, this sheet fades the menu audio over one second and silences the depot
 * sound; when fade-in completes, it quits the application.
 */
using UnityEngine;

public class ExitGameSheet : MenuSheet {
	public TweenVolume MenuVolume;
	public DepotConfigurator DepConf;

	public override void OnFadeInCompleted()
	{
		base.OnFadeInCompleted();
		Application.Quit();
	}

	public override void OnFadeInStarted()
	{
		base.OnFadeInStarted();
		MenuVolume.to = MenuVolume.audioSource.volume;
		MenuVolume.duration = 1F;
		MenuVolume.PlayReverse();
		DepConf.SetSoundVolume(0F);
	}
}
