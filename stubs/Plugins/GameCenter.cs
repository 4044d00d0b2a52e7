// Stand-in for the iOS Game Center plugin (GameCenterBinding, GameCenterManager and their types), written from the game's calls.
// The player is not signed in, so requests send nothing back; the binding records the calls it gets.
// Engine.Reset clears what they hold (accounts, records, event handlers), as a new run of the app would.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GameCenterLeaderboardTimeScope
{
	AllTime
}

public class GameCenterAchievement
{
	public string identifier;
}

public class GameCenterAchievementMetadata
{
	public string identifier;
}

public static class GameCenterManager
{
	public static event Action playerAuthenticated;

	public static event Action<List<GameCenterAchievementMetadata>> achievementMetadataLoaded;

	static GameCenterManager() { Engine.Resetting += () => { playerAuthenticated = null; achievementMetadataLoaded = null; }; }
}

public static class GameCenterBinding
{
	public static readonly List<string> calls = new List<string>();

	static GameCenterBinding() { Engine.Resetting += () => calls.Clear(); }

	public static void retrieveAchievementMetadata() { calls.Add("retrieveAchievementMetadata"); }

	public static void getAchievements() { calls.Add("getAchievements"); }
}
