using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Achievements/AchievementListener")]
//Awards the matching achievement/bonus and displays the effect
public class AchievementListener : MonoBehaviour 
{
	[Serializable]
	public class SAchievement
	{
		public string name;
		public int id;
		public int score;
		public bool IsTrick;
		public bool IsAchievement;
		public BasicEffect Effect;
	}

	public SAchievement[] m_Achievements;
	private Dictionary<int, SAchievement> m_IndexedAchievements = new Dictionary<int, SAchievement>();
	/// <summary>
	/// Ids already awarded since the last Restart; cleared so they can trigger again on a replay.
	/// </summary>
	private HashSet<int> m_Achieved = new HashSet<int>();

	void Start()
	{
		//Create id->achievement map
		foreach (SAchievement achievement in m_Achievements)
		{
			// Dictionary.Add throws on a duplicate id, so every id in m_Achievements must be
			// unique.
			m_IndexedAchievements.Add(achievement.id, achievement);
		}
	}

	void OnEnable()
	{
		Messenger<int, float>.AddListener(this.gameObject, "Achievement", OnAchievement);
		Messenger.AddListener(this.gameObject, "Restart", OnRestart);
	}

	void OnDisable()
	{
		Messenger<int, float>.RemoveListener(this.gameObject, "Achievement", OnAchievement);
		Messenger.RemoveListener(this.gameObject, "Restart", OnRestart);
	}
	
	void OnRestart()
	{
		m_Achieved.Clear();
	}

	void OnAchievement(ref int Achievement, ref float Progress)
	{
		//Check for active
		if (Achievements.s_Enabled == false) return;

		//Find achievement
		SAchievement achievement;
		// Ids with no configured entry are ignored.
		if (m_IndexedAchievements.TryGetValue(Achievement, out achievement))
		{
			//Only allow it to be triggered once
			if (m_Achieved.Contains(Achievement) == false)
			{
				m_Achieved.Add(Achievement);

		        //Add bonus and display
		        if (achievement.IsTrick)
		        {
		            // Tricks add the configured score as an in-game bonus under their name.
		            Messenger<int, string>.BroadcastToAllListeners("AddBonus", ref achievement.score, ref achievement.name);
		        }

        		//Update real achievements
				if (achievement.IsAchievement)
				{
					// Only entries flagged IsAchievement are pushed to the social service, with
					// the sender's progress, and shown in the achievement pop-up under their name.
					SocialAchievementInterface.UpdateAchievement(achievement.id.ToString(), Progress);
					Messenger<string>.BroadcastToAllListeners("ShowAchievement", ref achievement.name);
				}

        		//Play effect
				BasicEffect.PlayEffect(this.gameObject, achievement.Effect);
			}
		}
	}
}
