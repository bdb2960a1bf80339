/*
 * Loading screen that asynchronously loads the scene named in Globals.NextLevelName and shows its
 * progress. Awake dims the loading light, may lower the resolution and schedules the load half a
 * second ahead. Start picks a random hint from localization keys "1" to "11". Update shows
 * progress, starts the load once the delay passes and then clears the scene name. Scene activation
 * is enabled by the W key or by an SDK reply.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class LevelLoader : MonoBehaviour {

	public	UILabel		ProgressLabel;
    public string[] HintTexts;
    public UILabel Hint;

    public GameObject FntCache;

	public Light LoadingLight;
	
	private	AsyncOperation	_loadOperation;

    private LocalPlayer _local;

    private float _loadStart;
	// Use this for initialization
	void Awake()
    {
        // _local is used at once for the quality check, so LocalPlayer.Instance() must return an
        // instance here.
        _local = LocalPlayer.Instance();
        if( LoadingLight )
        {
            LoadingLight.intensity = 0.0f;
        }

        // Optimisation.
        // Lower screen resolution.
        if(_local.GameQuality == Quality.eLow &&
            Screen.height >= 1080)
        {
            // Keeps the aspect ratio at 720 lines. For example, 2560x1440 gives an aspect of about
            // 1.778 and a 1280x720 fullscreen mode.
            float aspect = ( float )Screen.width / ( float )Screen.height;
            Screen.SetResolution( Mathf.RoundToInt( 720.0f * aspect ),
                                  720,
                                  true );
        }

        // Update compares this time against Time.time to start the load 0.5 s later.
        _loadStart = 0.5f + Time.time;

        if (_local.LoadAdOnLevelLoad)
        {
            _local.LoadAdOnLevelLoad = false;
        }
    }


    void Start()
    {
        Dictionary<string, string> LocalMap = LocalizationManager.instance.localizationMap;

        // Each key "1" to "11" must exist, or the dictionary lookup throws.
        HintTexts = new string[11];
        for (int i = 0; i < 11; i++)
            HintTexts[i] = LocalMap[ (i + 1).ToString()];
            
        Application.backgroundLoadingPriority  = ThreadPriority.Low;

        if(_loadStart == 0)
        {
            _loadOperation = SceneManager.LoadSceneAsync( Globals.NextLevelName );
        
            Globals.NextLevelName  = null;
        }
        Hint.text = HintTexts[UnityEngine.Random.Range( 0, HintTexts.Length )];

        UnityCallSDK.Instance.Loading(null);
    }

   


    // Update is called once per frame
    void Update ()
	{
        // Allow scene activation.
        if( Input.GetKeyDown( KeyCode.W ) && _loadOperation != null )
			_loadOperation.allowSceneActivation = true;
	
		// Progress runs from 0 to 1. It is shown as a rounded percent and also drives the light
		// intensity.
		if( _loadOperation != null )
		{
			ProgressLabel.text = LocalizationManager.instance.localizationMap["51137"] + Mathf.RoundToInt( _loadOperation.progress * 100.0f ).ToString() + "%";
			if( LoadingLight )
			{
				LoadingLight.intensity = _loadOperation.progress;
			}
		}
        else
        {
			ProgressLabel.text = string.Format( "{0} ... 0%", LocalizationManager.instance.localizationMap["51137"] );
		}

        // Runs once: resetting _loadStart to 0 keeps later frames from starting a second load.
        if( _loadStart > 0.0f && _loadStart < Time.time )
        {
            _loadOperation = SceneManager.LoadSceneAsync( Globals.NextLevelName );
            var LoadingADState = UnityCallSDK.U3dCallSDKReturnString("113");
            Debug.Log("113������ѯ���:" + LoadingADState[0]);
            // Activation is enabled here only when the reply's first element is "1".
            if (LoadingADState[0] == "1")
            {
                _loadOperation.allowSceneActivation = true;
            }
            Globals.NextLevelName = null;
            _loadStart = 0.0f;
        }
   
    }

    void OnDestroy()
    {
    }
}
