// Stand-in for the OpenFeint plugins (the Android OpenFeintFacade and the static OpenFeint API), written from the game's calls.
// Not logged in unless a test says so (OpenFeintFacade.TestSetUser); both record the calls they get.
// Engine.Reset clears what they hold (accounts, records, event handlers), as a new run of the app would.
using System.Collections.Generic;
using UnityEngine;

public class OpenFeintFacade
{
	private static string s_UserName;

	public static readonly List<string> calls = new List<string>();

	static OpenFeintFacade() { Engine.Resetting += () => { s_UserName = null; calls.Clear(); }; }

	// Test switch: logs this user in (null: logged out).
	public static void TestSetUser(string userName) { s_UserName = userName; }

	public void Init(string appName, string key, string secret, string id, int flags) { calls.Add("Init " + id); }

	public bool isUserLoggedIn() { return s_UserName != null; }

	public string userName() { return s_UserName ?? string.Empty; }

	public void SubmitScore(string leaderboardId, int score) { calls.Add("SubmitScore " + leaderboardId + " " + score); }

	public void UpdateAchievement(int achievementId, float progress, bool showNotification) { calls.Add("UpdateAchievement " + achievementId + " " + progress); }

	public void UnlockAchievement(int achievementId) { calls.Add("UnlockAchievement " + achievementId); }

	public void LaunchDashboard() { calls.Add("LaunchDashboard"); }

	public void LaunchLeaderboards() { calls.Add("LaunchLeaderboards"); }

	public void LaunchDashboardWithLeaderboardID(string leaderboardId) { calls.Add("LaunchDashboardWithLeaderboardID " + leaderboardId); }

	public void LaunchAchievements() { calls.Add("LaunchAchievements"); }
}

public static class OpenFeint
{
	public enum eDashboardPage
	{
		LEADERBOARDS,
		ACHIEVEMENTS
	}

	public static string releaseVersionString = "stand-in";

	public static readonly List<string> calls = new List<string>();

	static OpenFeint() { Engine.Resetting += () => calls.Clear(); }

	public static void LaunchDashboard() { calls.Add("LaunchDashboard"); }

	public static void LaunchDashboard(eDashboardPage page) { calls.Add("LaunchDashboard " + page); }

	public static void UnlockAchievement(string achievementId) { calls.Add("UnlockAchievement " + achievementId); }

	public static void UpdateAchievement(string achievementId, int percentComplete, bool showNotification) { calls.Add("UpdateAchievement " + achievementId + " " + percentComplete); }

	public static void SubmitHighScore(int score, string leaderboardId) { calls.Add("SubmitHighScore " + score + " " + leaderboardId); }

	public static void InGameNotification(string text, string imageName) { calls.Add("InGameNotification " + text); }

	public static void SwitchGameFeed() { calls.Add("SwitchGameFeed"); }

	public static void RefreshGameFeed() { calls.Add("RefreshGameFeed"); }

	public static void SwitchCustomizeGameFeed() { calls.Add("SwitchCustomizeGameFeed"); }
}
