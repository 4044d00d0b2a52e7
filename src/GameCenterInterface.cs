using UnityEngine;
using System.Collections.Generic;

public class GameCenterInterface : MonoBehaviour
{
    public static Dictionary<string, GameCenterAchievement> m_PlayerAchievements = null;
    public static Dictionary<string, GameCenterAchievementMetadata> m_Achievements;
    private static bool m_Init = false;

    void Start()
    {
    }

    void Awake()
    {
        // The static flag keeps one instance for the whole run: the first survives scene loads,
        // and later copies are destroyed at once. The flag is never reset, so if the kept one is
        // destroyed, no replacement survives.
        if (!m_Init)
        {
            DontDestroyOnLoad(this.gameObject);
            m_Init = true;
        }
        else
        {
            DestroyImmediate(this.gameObject);
        }
    }

	/// <summary>
	/// This is always false. The leaderboard and achievement calls below are empty, and GetID and
	/// GetAlias return empty strings.
	/// </summary>
	public static bool IsWindowOpen()
	{
		return false;
	}
	
    /// <summary>
    /// Submits a score
    /// </summary>
    /// <param name="score">numeric value to submit</param>
    /// <param name="categoryId">the leaderboard identifier in iTunesConnect</param>
    static public void ReportScore(int score, string categoryId)
    {
    }
    /// <summary>
    /// just so you can get it if you want it
    /// </summary>
    /// <returns></returns>
    static public string GetID()
    {
        return string.Empty;
    }

    /// <summary>
    /// just so you can get it if you want it
    /// </summary>
    /// <returns></returns>
    static public string GetAlias()
    {
        return string.Empty;
    }

    /// <summary>
    /// shows the default leader boards
    /// </summary>
    static public void ShowLeaderboard()
    {
        GameCenterInterface.ShowLeaderboard(GameCenterLeaderboardTimeScope.AllTime, null);
    }

    static public void ShowLeaderboard(GameCenterLeaderboardTimeScope timeScope)
    {
        GameCenterInterface.ShowLeaderboard(timeScope, null);
    }

    static public void ShowLeaderboard(string categoryId)
    {
        GameCenterInterface.ShowLeaderboard(GameCenterLeaderboardTimeScope.AllTime, categoryId);
    }

    static public void ShowLeaderboard(GameCenterLeaderboardTimeScope timeScope, string categoryId)
    {
    }

    static public void ReportAchievement(string id)
    {
        // This passes 100, the top of Game Center's percent scale.
        ReportAchievement(id, 100);
    }

    static public void ReportAchievement(string id, float progress)
    {
    }

    static public void ShowAchievements()
    {
    }

    static private void OnPlayerAuthenticated()
    {
        // You should stop listening to playerAuthenticated evemt once id if fired.
        GameCenterManager.playerAuthenticated -= OnPlayerAuthenticated;

        // Get density metadata that defines all the achievemnets as well as progress (GameCenterAchievementMetadata)
        GameCenterManager.achievementMetadataLoaded += OnGetAchievements;
        // The handler is attached before the request is made so the result is not missed, and it
        // detaches itself when it runs.
        GameCenterBinding.retrieveAchievementMetadata();
    }

    static private void OnPlayerFailedToAuthenticate(string error)
    {
        Debug.Log("GameCenterInterface::OnPlayerFailedToAuthenticate(): " + error);
    }

    static private void OnGetPlayerAchievements(List<GameCenterAchievement> achievements)
    {
        foreach (GameCenterAchievement achievement in achievements)
        {
            // Later entries replace earlier ones with the same identifier. m_PlayerAchievements
            // must be assigned first, because it starts null.
            if (!m_PlayerAchievements.ContainsKey(achievement.identifier))
            {
                m_PlayerAchievements.Add(achievement.identifier, achievement);
            }
            else
            {
                m_PlayerAchievements[achievement.identifier] = achievement;
            }
        }
    }

    static private void OnGetAchievements(List<GameCenterAchievementMetadata> achievements)
    {
        GameCenterManager.achievementMetadataLoaded -= OnGetAchievements;
        foreach (GameCenterAchievementMetadata achievement in achievements)
        {
            // Add throws on a duplicate identifier, and m_Achievements must already be assigned.
            m_Achievements.Add(achievement.identifier, achievement);
        }
    }

    static private void OnReportAchievement(string id)
    {
        GameCenterBinding.getAchievements();
    }
}
