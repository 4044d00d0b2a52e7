/*
 * Immediate-mode test panel that, on each OnGUI pass, draws buttons calling static methods on
 * OpenFeintInterface, GameCenterInterface and SocialAchievementInterface, and shows the OpenFeint
 * alias. Three text fields edit an achievement id, a score and a percentage kept in the fields,
 * which persist between frames because OnGUI redraws everything from them.
 */
using UnityEngine;

public class testOpenFeint : MonoBehaviour
{
	private float mAchievementPercentage;
	private int mHighscore=10;
	private int mAchievement=1297792;
	void OnGUI()
	{
		if (GUI.Button (new Rect (410,45,300,30), "OpenFeint Dashboard"))
		{
			OpenFeintInterface.ShowDashboard();
		}
		if (GUI.Button (new Rect (10,90,300,30), "Gamecenter Leaderboard"))
		{
			GameCenterInterface.ShowLeaderboard("world1");
		}
		if (GUI.Button (new Rect (410,90,300,30), "OpenFeint Leaderboard"))
		{
			OpenFeintInterface.ShowLeaderboard("947536");
		}
		if (GUI.Button (new Rect (10,130,300,30), "Gamecenter Leaderboards"))
		{
			GameCenterInterface.ShowLeaderboard();
		}
		if (GUI.Button (new Rect (410,130,300,30), "OpenFeint Leaderboards"))
		{
			OpenFeintInterface.ShowLeaderboards();
		}
		GUI.Label (new Rect (10,10,300,30), "Alias:"+OpenFeintInterface.GetAlias());
		if (GUI.Button (new Rect (10,210,300,30), "Gamecenter Achievements"))
		{
			GameCenterInterface.ShowAchievements();
		}
		if (GUI.Button (new Rect (410,210,300,30), "OpenFeint Achievements"))
		{
			OpenFeintInterface.ShowAchievements();
		}
		
		// The field is filled from mAchievement on every pass, so only text that parses as an int
		// survives: typing "12a" fails TryParse, leaves mAchievement unchanged, and the next pass
		// shows the old number again.
		string achievementText=GUI.TextField(new Rect(170,310,100,30), mAchievement.ToString());
		int parsedAchievement;
        if (int.TryParse(achievementText, out parsedAchievement) && mAchievement != parsedAchievement)
        {
            mAchievement = parsedAchievement;
        }
		
		if (GUI.Button (new Rect (10,310,150,30), "UnlockAchievement"))
		{
			// Sends this pass's raw field text, not the parsed mAchievement.
			SocialAchievementInterface.UnlockAchievement(achievementText);
		}
		string highscoreText=GUI.TextField(new Rect(170,345,200,30), mHighscore.ToString());
		int parsedHighscore;
		if (int.TryParse(highscoreText, out parsedHighscore) && mHighscore!=parsedHighscore)
		{
			mHighscore=parsedHighscore;
		}
		if (GUI.Button (new Rect (10,345,150,30), "ReportScore"))
		{
			SocialAchievementInterface.ReportScore("overall", mHighscore);
		}
		string achievementpercentage=GUI.TextField(new Rect(170,380,100,30), mAchievementPercentage.ToString());
		float  parsedPercentage;
		if (float.TryParse(achievementpercentage, out parsedPercentage) && mAchievementPercentage!=parsedPercentage)
		{
			mAchievementPercentage=parsedPercentage;
		}
        if(GUI.Button (new Rect (10,385,150,30), "UpdateAchievement"))
		{
			// Pairs the achievement text with the last parsed percentage.
			SocialAchievementInterface.UpdateAchievement(achievementText, mAchievementPercentage);
		}
	}
}
