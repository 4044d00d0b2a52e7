using UnityEngine;

public class SocialListener : MonoBehaviour {
	
	public int m_World = -1;
	public int m_Level = -1;
	
	public void OnFacebookPostCurrentLevelStats()
	{
		string name = string.Empty;
		Messenger<string>.BroadcastToAllListeners("GetLevelPrefix", ref name);
		FacebookPostLevelStats(name);
	}
	public void OnFacebookPostStats()
	{
		if(m_World > 0 && m_Level <= 0)
		{
			FacebookPostWorldStats(m_World);
		}
		else if(m_World > 0 && m_Level > 0)
		{
			FacebookPostLevelStats(m_World.ToString () + "-" + m_Level.ToString ());
		}
	}
	
	public void FacebookPostWorldStats(int world)
	{
		int idx = 0;
		int w = 0;
		string tag = string.Empty;
		if(!Utilities.TryParseWorldLevel(world + "-1", out w, out idx, out tag))
		{
			return;
		}
		
		GameModeStrategy.TrackedStats stats = null;
		string key = "world" + world;
		stats = Utilities.Load<GameModeStrategy.TrackedStats>(key); 
		if(stats == null)
		{
			return;
		}
		
		string[] args = new string[6];
		args[0] = w.ToString();
		args[1] = tag;
		args[2] = stats.m_Bounces.ToString();
		args[3] = stats.m_StarsCollected.ToString();
		args[4] = stats.m_BrokenBricks.ToString();
		args[5] = stats.Score.ToString("N0");
				
		Messenger<bool>.AddListener( gameObject, "OnFacebookPost", OnFacebookPost );
		SocialNetworkInterface.Facebook_PostToWall( SocialNetworkInterface.PostType.WORLD_COMPLETED, args );	
	}
	
	public void FacebookPostLevelStats(string levelTitle)
	{
		int idx = 0;
		int w = 0;
		string tag = string.Empty;
		if(!Utilities.TryParseWorldLevel(levelTitle, out w, out idx, out tag))
		{
			return;
		}
		
		GameModeStrategy.TrackedStats stats = Utilities.Load<GameModeStrategy.TrackedStats>("lvl" + levelTitle);
		if(stats == null)
		{
			return;
		}
				
		string[] args = new string[7];
		
		/*
         *  arguments[0] = level number
         *  arguments[1] = world number
         *  arguments[2] = Tag
         *  arguments[3] = total super stars
         *  arguments[4] = stars collected
         *  arguments[5] = total possible stars
         *  arguments[6] = score
         */
		
		args[0] = idx.ToString();
		args[1] = w.ToString();
		args[2] = tag;
		args[3] = stats.SuperStars.ToString();
		args[4] = stats.m_StarsCollected.ToString();
		args[5] = stats.m_TotalStars.ToString();
		args[6] = stats.Score.ToString("N0");
		
		Messenger<bool>.AddListener(gameObject, "OnFacebookPost", OnFacebookPost);
        SocialNetworkInterface.Facebook_PostToWall( SocialNetworkInterface.PostType.LEVEL_COMPLETED, args );
	}

    public void OnFacebookPost (ref bool success)
    {
		if(success)
		{
			// unlock the achievement
			SocialAchievementInterface.UnlockAchievement("11");
		}
		MetricsInterface.logEvent("PostedToFacebook");
		
        Messenger<bool>.RemoveListener(gameObject, "OnFacebookPost", OnFacebookPost);
    }

	// For leaderboard, we only display per-world currently 
    public void OnGameCenterDisplayCurrentLeaderboard()
    {
		string name = string.Empty;
		Messenger<string>.BroadcastToAllListeners("GetLevelPrefix", ref name);
		int idx = 0;
		int w = 0;
		string tag = string.Empty;
		if(!Utilities.TryParseWorldLevel(name, out w, out idx, out tag))
		{
			return;
		}
		GameCenterInterface.ShowLeaderboard("world" + w);
    }
    public void OnGameCenterDisplayLeaderboard()
    {
		if( m_World > 0 )
		{
        	GameCenterInterface.ShowLeaderboard("world" + m_World);
		}
    }
    public void OnGameCenterDisplayAchievements()
    {
        GameCenterInterface.ShowAchievements();
    }

    public void OnOpenFeintDisplayCurrentLeaderboard()
    {
    }
    public void OnOpenFeintDisplayLeaderboard()
    {
    }
    public void OnOpenFeintDisplayAchievements()
    {
    }

	public void OnPapayaDisplayCurrentLeaderboard()
    {
		#if UNITY_IPHONE
        PapayaInterface.ShowSocial(PPY.UI_LEADERBOARD);
		#endif
    }
    public void OnPapayaDisplayLeaderboard()
    {
		#if UNITY_IPHONE
        PapayaInterface.ShowSocial(PPY.UI_LEADERBOARD);
		#endif
    }
    public void OnPapayaDisplayAchievements()
    {
		#if UNITY_IPHONE
        PapayaInterface.ShowSocial(PPY.UI_ACHIEVEMENT);
		#endif
    }
}
