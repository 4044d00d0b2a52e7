/*
 * On-screen test menu for OpenFeint calls. A scroll view holds buttons for dashboard pages,
 * achievement unlock and update, high-score submission, a notification and game-feed actions. Text
 * field edits are kept in fields, since OnGUI rebuilds the controls every frame. The layout
 * doubles on screens 640 or more wide.
 */
using UnityEngine;
using System;

public class ofunitytest : MonoBehaviour
{
	string				mAchievementID = "1297792";
	string				mAchievementPercentage = "10";
	Vector2				scrollPosition				= new Vector2();
	string				mLeaderboardID = "947536" ;
	string				mHighscore = "100";
	
	
	void OnGUI()
	{
		float Left = 0;
		
		float w = 280;
		float h = 40;
		// The row step is the button height plus a 10 gap, computed before any doubling. Doubled,
		// it becomes 100 against 80-high buttons, a 20 gap.
		float d = 10 + h;
		float y = 30;
		
		Rect TestArea = new Rect(0,0,320,400);
		
		float ScrollWidth = 320;
		float ScrollHeight = 580;
		//Screen > 320
		if (Screen.width >= 640)
		{
			w *= 2.0f;
			h *= 2.0f;
			d *= 2.0f;
			y *= 2.0f;
			TestArea.width *= 2.0f;
			TestArea.height *= 2.0f;
			
			ScrollWidth *= 2.0f;
			ScrollHeight *= 2.0f;
		}
		Left = 0.0f;
		
		// The content (320 by 580) is taller than the 320 by 400 view, so the list scrolls.
		scrollPosition = GUI.BeginScrollView (TestArea, scrollPosition, new Rect(0, 0,ScrollWidth, ScrollHeight));
		
		if(GUI.Button(new Rect(Left,y,w,h), "Dashboard"))
		{
  			OpenFeint.LaunchDashboard();
		}
		y+= d;
		
		if(GUI.Button(new Rect(Left,y,w,h), "Leaderboards"))
		{
  			OpenFeint.LaunchDashboard(OpenFeint.eDashboardPage.LEADERBOARDS);
		}
		y+= d;
		if(GUI.Button(new Rect(Left,y,w,h), "Achievements"))
		{
  			OpenFeint.LaunchDashboard(OpenFeint.eDashboardPage.ACHIEVEMENTS);
		}
		y+= d;
		// GUI.TextField returns the edited text, and storing it keeps the edit for the next frame.
		string achievementstr =GUI.TextField(new Rect(Left,y,(w/2)-5,h), mAchievementID);		
		if(achievementstr != mAchievementID)
		{
			mAchievementID = achievementstr;
		}
		if(GUI.Button(new Rect(Left+(w/2)+5, y,(w/2)-10,h), "Unlock Achievement"))
		{
			OpenFeint.UnlockAchievement(achievementstr);
		}
		y+= d;
		string percentagestr = GUI.TextField(new Rect(Left,y,(w/2)-5,h), mAchievementPercentage);
		if(percentagestr != mAchievementPercentage)
		{
			mAchievementPercentage = percentagestr;
		}
		if(GUI.Button(new Rect(Left+(w/2)+5, y,(w/2)-10,h), "Update Achievement"))
		{
			// Uses the achievement ID from the field above. Non-numeric text sends nothing.
			int percentage;
			if(int.TryParse(percentagestr, out percentage))
			{
				OpenFeint.UpdateAchievement(achievementstr, percentage, true);
			}
		}
		y+= d;
		// This row is split into thirds: leaderboard ID, score, then the submit button.
		string leaderboardstr = GUI.TextField(new Rect(Left,y,(w/3)-5,h), mLeaderboardID);
		if(leaderboardstr != mLeaderboardID)
		{
			mLeaderboardID = leaderboardstr;
		}
		string highscorestr = GUI.TextField(new Rect(Left+(w/3),y,(w/3)-5,h), mHighscore);
		if(mHighscore!=highscorestr)
		{
			mHighscore = highscorestr;
		}
		if(GUI.Button(new Rect(Left+((w/3)*2)+10, y,(w/3)-5,h), "Submit High Score"))
		{
			int score;
			// A score that is not an integer submits nothing.
			if(int.TryParse(mHighscore, out score))
			{
				OpenFeint.SubmitHighScore(score ,mLeaderboardID);
			}
		}
		
		y+= d;
		if(GUI.Button(new Rect(Left,y,w,h), "In-game Notification"))
		{
			OpenFeint.InGameNotification("notification", string.Empty);
		}
		y+= d;
		if(GUI.Button(new Rect(Left,y,w,h), "Switch Game Feed"))
		{
			OpenFeint.SwitchGameFeed();
		}
		y+= d;
		if(GUI.Button(new Rect(Left,y,w,h), "Refresh Game Feed"))
		{
			OpenFeint.RefreshGameFeed();	
		}
		y+= d;
		if(GUI.Button(new Rect(Left,y,w,h), "Switch Customize Game Feed"))
		{
			OpenFeint.SwitchCustomizeGameFeed();
		}
		y+= d;
		
		// Shows the library's release version string at the bottom of the list.
		GUI.Label(new Rect(Left,y,w,h),OpenFeint.releaseVersionString);
		GUI.EndScrollView();
	}
}
