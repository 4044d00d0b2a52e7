using UnityEngine;
using System.Collections;

public class RateThisApp : MonoBehaviour {
	
    public string m_AppID = string.Empty;
    public string m_RateUrl = "http://www.studio.example/mobileapi/rate/%s?device=%s";
	public string m_AndroidURI = "market://details?id=com.example.bounce";
	public string m_AmazonURL = "http://www.amazon.com/gp/mas/dl/android?p=com.example.bounce";
    public string m_MessageTitle = "Enjoying this game?";
    public string m_Message = "If so, please rate our app with 5 stars to share the love!";
	
    public int m_LaunchesBeforePopup = 15;
    public float m_TimeBeforePopup = 86400.0f; //# seconds after install before the user can be prompted to rate it.
    public int m_RatingVersion = 1; //increase this to force a re-ask of the user to rate the app

	public bool m_AutoPopupOnLaunchCounter = false;
	public bool m_DEBUGForceAlwaysRating = false;
	
	protected int m_CurrentLaunchCounter = 0;
	
	/// <summary>
	/// Static, so it outlives scene loads. The first instance is kept, and any later copy destroys
	/// itself in Awake.
	/// </summary>
	static bool m_Init = false;
	
	//====================================================================================
	// Awake() - mark us as not to destroy on load, and listen for the popup message from
	//	    native code.
	//====================================================================================
	void Awake()
	{
		if( false == m_Init )
		{
			DontDestroyOnLoad(gameObject);
			m_Init = true;
			// Only the kept instance registers, so the popup message is handled once.
			Messenger.AddListener( gameObject, "PopupRateThisApp", OnPopupRateThisApp );
		}
		else
		{
			DestroyImmediate(gameObject);
		}
	}

	//====================================================================================
	// Start() - wait a frame, then check whether the rating popup should be shown.
	//====================================================================================	
    public IEnumerator Start () 
	{
		
		// Waits one frame before the first check.
		yield return null;
		CheckPopup();
    }
	
	//====================================================================================
	// CheckPopup() -- Register with etcandroid manager for the button click callback and
	//	    handle the popup logic
	//====================================================================================
	void CheckPopup()
	{
		// Removed before it is added, so repeated checks on resume never register the handler
		// twice.
		EtceteraAndroidManager.alertButtonClickedEvent -= OnRateApp;
		EtceteraAndroidManager.alertButtonClickedEvent += OnRateApp;
		
		m_CurrentLaunchCounter = PlayerPrefs.GetInt("CurrentLaunchCounter", 0);
		//Only auto register launches if the user has set it up to do so!
		if( m_AutoPopupOnLaunchCounter )
		{
			// Resumes count as launches too, because OnApplicationPause also calls CheckPopup. The
			// count is saved at once.
			m_CurrentLaunchCounter++;
			PlayerPrefs.SetInt("CurrentLaunchCounter", m_CurrentLaunchCounter );
			PlayerPrefs.Save();
			
			// The counter is never reset. With a limit of 15, the 15th check and every later one
			// ask again until the app is rated.
			if( (m_CurrentLaunchCounter >= m_LaunchesBeforePopup) || (m_DEBUGForceAlwaysRating) )
			{
				OnPopupRateThisApp();
			}
		}
	}
	
	//====================================================================================
	// OnApplicationPause(paused) -- Recheck the popup when we start running again (onDeviceResume)
	//====================================================================================
	void OnApplicationPause(bool Paused)
	{
		if( false == Paused )
		{
			CheckPopup();
		}
	}
	
	//====================================================================================
	// OnPopupRateThisApp() - Handle the message that says we're ready to pop up and ask the user
	//	    to rate the app.
	//====================================================================================
	void OnPopupRateThisApp()
	{
		if( m_DEBUGForceAlwaysRating )
		{
			//DEBUG!
			if( PlatformExtraInfo.IsAmazonStore() )
				Application.OpenURL(m_AmazonURL);
			else
				Application.OpenURL(m_AndroidURI);
		}
		else
		{			
			// Rating is tracked per version. A stored 1 with m_RatingVersion raised to 2 asks
			// again.
			bool AlreadyRated = PlayerPrefs.GetInt("RatedApp", 0) >= m_RatingVersion;
			
			if( false == AlreadyRated )
            {
                EtceteraAndroid.showAlert(m_MessageTitle, m_Message, "Rate Now!", "Later");
            }
		}
	}
	
	//====================================================================================
	// OnRateApp(Button Text) - Handle the button being pressed by the user if its the
	//	    rate now button.  Other logic handled in the button itself.
	//
	//	BtnText: Button text - used to decide what happened.
	//====================================================================================
	void OnRateApp(string BtnText)
	{
		// Must match the positive button text passed to showAlert exactly.
		if( "Rate Now!" == BtnText )
		{
			if( PlatformExtraInfo.IsAmazonStore() )
				Application.OpenURL(m_AmazonURL);
			else
				Application.OpenURL(m_AndroidURI);
			
			// Only "Rate Now!" stores the version. "Later" stores nothing, so the user is asked
			// again.
			PlayerPrefs.SetInt("RatedApp", m_RatingVersion );
			PlayerPrefs.Save();
		}
	}
}
