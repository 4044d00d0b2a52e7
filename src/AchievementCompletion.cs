/*
 * On a CheckCompletionAchievements message, reports progress toward per-world level, per-world
 * star, total level and total star achievements. It asks listeners for the level prefix and parses
 * world and level from it. It loads saved per-world stats and broadcasts each percentage with its
 * matching id. If the prefix fails to parse, nothing is reported.
 */
using UnityEngine;
using System;

[AddComponentMenu("Achievements/AchievementCompletion")]
public class AchievementCompletion : Achievement 
{
	public string m_LastOriginalLevel;
	public int[] m_AchievementsLevels;
	public int m_LevelsPerWorld;
	public int[] m_AchievementsStars;
	public int m_StarsPerWorld;
	public int m_AcheivementChampion;

	//Subscribes to CheckCompletionAchievements message
	void OnEnable()
	{
		Messenger.AddListener(this.gameObject, "CheckCompletionAchievements", OnSuccess);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(this.gameObject, "CheckCompletionAchievements", OnSuccess);
	}

	void OnSuccess()
	{
		int achievement;
		float progress = 100.0f;

		string levelPrefix = String.Empty;
		Messenger<string>.BroadcastToAllListeners("GetLevelPrefix", ref levelPrefix);
		int level;
		int world;
		string original;
		if (!Utilities.TryParseWorldLevel(levelPrefix, out world, out level, out original))
		{
			return;
		}

		//Check level
		if (m_AchievementsLevels.Length >= world)
		{
			achievement = m_AchievementsLevels[world - 1];
			progress = (float)level / (float)m_LevelsPerWorld * 100.0f;
			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref achievement, ref progress);
		}

		//Check stars
		GameModeStrategy.TrackedStats stats = Utilities.Load<GameModeStrategy.TrackedStats>("world" + world);
		// Stars are reported only when saved stats exist for the current world.
		if (stats != null && m_AchievementsStars.Length >= world)
		{
			achievement = m_AchievementsStars[world - 1];
			progress = (float)stats.SuperStars / (float)m_StarsPerWorld * 100.0f;
			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref achievement, ref progress);
		}

		int levelLimit;
		int worldLimit;
		string original2;
		// m_LastOriginalLevel supplies the last world, so totals are measured against worldLimit
		// full worlds. For world 3, level 4, 10 levels per world and limit 5, the total is 24 of
		// 50, or 48 percent.
		if (Utilities.TryParseWorldLevel(m_LastOriginalLevel, out worldLimit, out levelLimit, out original2))
		{
			//Check total finished levels
			int total = (world - 1) * m_LevelsPerWorld + level;
			progress = (float)total / (float)(worldLimit * m_LevelsPerWorld) * 100.0f;
			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_Achievement, ref progress);

			//Check total finished stars
			int totalStars = 0;
			// Sums SuperStars over worlds worldLimit down to 1, skipping worlds with no saved
			// stats.
			for (int i = worldLimit; i > 0; --i)
			{
				GameModeStrategy.TrackedStats worldStats = Utilities.Load<GameModeStrategy.TrackedStats>("world" + i);
				if (worldStats != null)
				{
					totalStars += worldStats.SuperStars;
				}
			}
			if (totalStars > 0)
			{
				progress = (float)totalStars / (float)(worldLimit * m_StarsPerWorld) * 100.0f;
				Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_AcheivementChampion, ref progress);
			}
		}
	}
}
