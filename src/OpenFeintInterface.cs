/*
 * Keeps one persistent OpenFeintFacade and forwards score, achievement and dashboard calls to it
 * through static methods. The first Awake marks its object DontDestroyOnLoad and initialises the
 * facade from the inspector fields. Any later instance destroys its own GameObject, so only the
 * first instance's settings are used. Every call except ShowDashboard is dropped unless IsLoggedOn
 * reports a logged-in user.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class OpenFeintInterface : MonoBehaviour
{
	public string _AppName = "Bounce";

	public string _Key = "YOUR_OPENFEINT_KEY";

	public string _Secret = "YOUR_OPENFEINT_SECRET";

	public string _ID = "YOUR_OPENFEINT_APP_ID";

	private static bool m_Init;

	private static OpenFeintFacade m_AndroidOpenFeint = null;

	private void Awake()
	{
		if (!m_Init)
		{
			Object.DontDestroyOnLoad(base.gameObject);
			m_Init = true;
			m_AndroidOpenFeint = new OpenFeintFacade();
			m_AndroidOpenFeint.Init(_AppName, _Key, _Secret, _ID, 1);
		}
		else
		{
			Object.DestroyImmediate(base.gameObject);
		}
	}

	public static void ReportScore(int score, string leaderboard)
	{
		if (IsLoggedOn())
		{
			m_AndroidOpenFeint.SubmitScore(leaderboard, score);
		}
	}

	public static void ShowDashboard()
	{
		if (m_AndroidOpenFeint != null)
		{
			m_AndroidOpenFeint.LaunchDashboard();
		}
	}

	public static void ShowLeaderboards()
	{
		if (IsLoggedOn())
		{
			m_AndroidOpenFeint.LaunchLeaderboards();
		}
	}

	public static void UpdateAchievement(int achievement, float progress)
	{
		if (IsLoggedOn())
		{
			m_AndroidOpenFeint.UpdateAchievement(achievement, progress, false);
		}
	}

	public static void UnlockAchievement(int achievement)
	{
		if (IsLoggedOn())
		{
			m_AndroidOpenFeint.UnlockAchievement(achievement);
		}
	}

	public static void ShowLeaderboard(string leaderboard)
	{
		if (IsLoggedOn())
		{
			m_AndroidOpenFeint.LaunchDashboardWithLeaderboardID(leaderboard);
		}
	}

	public static void ShowAchievements()
	{
		if (IsLoggedOn())
		{
			m_AndroidOpenFeint.LaunchAchievements();
		}
	}

	public static bool IsLoggedOn()
	{
		// False until the first Awake has created the facade.
		return (m_AndroidOpenFeint == null) ? false : m_AndroidOpenFeint.isUserLoggedIn();
	}

	public static string GetAlias()
	{
		// Returns an empty string when no user is logged in.
		return (!IsLoggedOn()) ? string.Empty : m_AndroidOpenFeint.userName();
	}
}
