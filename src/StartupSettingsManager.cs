using UnityEngine;

//=================================
// StartupSettingsManager.cs - script for putting production settings in one place
// that are independent of Unity defaults.
//=================================
public class StartupSettingsManager : MonoBehaviour {
	
	public bool m_AllowAutoRotatePortrait = false;
	public bool m_AllowAutoRotatePortraitUpsideDown = false;
	public bool m_AllowAutoRotateLandscapeRight = true;
    public bool m_AllowAutoRotateLandscapeLeft = true;

//Platform specific keyboard rotation and service keys - set these in the inspector.
    public bool m_iPhoneAllowKeyboardAutoRotate;
    public string m_FlurryAPIKey;
    public string m_TapjoyAppID;
    public string m_TapjoySecretKey;
    public string m_TapjoyAppIdIpad;
    public string m_TapjoySecretKeyIpad;

	static bool m_Init = false;

    void Start()
    {
        Screen.autorotateToPortrait = m_AllowAutoRotatePortrait;
        Screen.autorotateToPortraitUpsideDown = m_AllowAutoRotatePortraitUpsideDown;
        Screen.autorotateToLandscapeRight = m_AllowAutoRotateLandscapeRight;
        Screen.autorotateToLandscapeLeft = m_AllowAutoRotateLandscapeLeft;
        // Unless keyboard rotation is allowed, the keyboard takes the same orientations the screen
        // allows.
        if(!m_iPhoneAllowKeyboardAutoRotate)
        {
		    iPhoneKeyboard.autorotateToPortrait = Screen.autorotateToPortrait;
		    iPhoneKeyboard.autorotateToPortraitUpsideDown = Screen.autorotateToPortraitUpsideDown;
		    iPhoneKeyboard.autorotateToLandscapeRight = Screen.autorotateToLandscapeRight;
		    iPhoneKeyboard.autorotateToLandscapeLeft = Screen.autorotateToLandscapeLeft;
        }
		
		// Analytics start only when a key is set.
		if( false == string.IsNullOrEmpty(m_FlurryAPIKey) )
		{
			MetricsInterface.init(m_FlurryAPIKey);	
		}
    }
	
	//====================================================================================
	// Awake() - Set as do not destory on load and mark as we have been loaded, otherwise
	//	destroy us - if we get placed more than once this prevents the gameplay issues
	//	that can occur as a result.
	//====================================================================================
	void Awake()
	{
		// The first instance persists across scenes. Later copies are destroyed in Awake, before
		// their Start can start analytics a second time.
		if( false == m_Init )
		{
			DontDestroyOnLoad(gameObject);
			m_Init = true;
		}
		else
		{
			DestroyImmediate(gameObject);
		}
	}
	
	//====================================================================================
	// OnApplicationPause(paused) -- called on suspend and resume - make sure we end our
	//	session as appropriate!
	//====================================================================================
	void OnApplicationPause(bool paused)
	{
		// Data is saved on suspend, and analytics start again on resume under the same key check.
		if (paused)
		{
			//flurry wont use file APIs towards the end of OnApplicationPause,
			//so we use OnApplicationQuit for that
			MetricsInterface.save();
		}
		else
		{
			if( false == string.IsNullOrEmpty(m_FlurryAPIKey) )
			{
				MetricsInterface.init(m_FlurryAPIKey);
			}
		}
	}
	
	//====================================================================================
	// OnApplicationQuit() -- one last chance for flurry to save.
	//====================================================================================
	void OnApplicationQuit()
	{
		// Saves analytics data once more on quit.
		MetricsInterface.save();
	}
	
	void Update()
	{
	}
}
