// Stand-in for the Papaya social plugin (PPY), written from the game's calls: no user is logged in; the calls are recorded.
// Engine.Reset clears what they hold (accounts, records, event handlers), as a new run of the app would.
using System.Collections.Generic;
using UnityEngine;

public class PPYUser
{
	public string name = string.Empty;
}

public static class PPY
{
	public static readonly List<string> calls = new List<string>();

	static PPY() { Engine.Resetting += () => calls.Clear(); }

	public static void SetScore(int score, string leaderboard) { calls.Add("SetScore " + score + " " + leaderboard); }

	public static void UpdateScore(int delta, string leaderboard) { calls.Add("UpdateScore " + delta + " " + leaderboard); }

	public static void UnlockAchievement(int id, string title, string description) { calls.Add("UnlockAchievement " + id); }

	public static void ShowSocial(int page) { calls.Add("ShowSocial " + page); }

	public static PPYUser GetUser() { return new PPYUser(); }
}
