/*
 * When this menu sheet starts fading in, it fades the menu volume out over one second and mutes
 * the depot sound. When the fade-in completes, it loads the "Levelloader" scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadLevelSheet : MenuSheet {

	public TweenVolume MenuVolume;
	public DepotConfigurator DepConf;
	public override void OnFadeInCompleted()
	{
		base.OnFadeInCompleted();
		
		SceneManager.LoadScene( "Levelloader" );
	}

	public override void OnFadeInStarted()
	{
		base.OnFadeInStarted();
		
		MenuVolume.duration = 1.0f;
		MenuVolume.PlayReverse();
		
		DepConf.SetSoundVolume( 0.0f );
	}
}
