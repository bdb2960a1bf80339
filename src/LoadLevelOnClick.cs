using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Example script showing how to load a level.
/// </summary>

[AddComponentMenu("NGUI/Examples/Load Level On Click")]
public class LoadLevelOnClick : MonoBehaviour
{
	public string levelName;

	void OnClick() {  
		// A null or empty name does nothing instead of trying to load.
		if(!string.IsNullOrEmpty( levelName ))
			SceneManager.LoadScene( levelName );
		
	}
}
