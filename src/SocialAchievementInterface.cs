/*
 * Maps game-side achievement and leaderboard ids to the ids of each social layer, and sends every
 * unlock, progress update and score to OpenFeintInterface, GameCenterInterface and
 * PapayaInterface. The first instance's Awake indexes the inspector arrays into static
 * dictionaries, and later instances destroy themselves before indexing. Achievement progress is
 * also kept in PlayerPrefs under "ACHV-" plus the id, which GetAchievement reads back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SocialAchievementInterface : MonoBehaviour
{
	[Serializable]
	public class SSocialLayerInfo
	{
		public string id;

		public int openfeintID;

		public string gamecenterID;

		public string papayaID;
	}

	public SSocialLayerInfo[] m_Achievements;

	public SSocialLayerInfo[] m_Leaderboards;

	/// <summary>
	/// Filled once by the first Awake; calls with an id that is not in the table do nothing.
	/// </summary>
	private static Dictionary<string, SSocialLayerInfo> m_IndexedAchievements = new Dictionary<string, SSocialLayerInfo>();

	private static Dictionary<string, SSocialLayerInfo> m_IndexedLeaderboards = new Dictionary<string, SSocialLayerInfo>();

	private static bool m_Init;

	private void Awake()
	{
		if (!m_Init)
		{
			UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
			m_Init = true;
		}
		else
		{
			UnityEngine.Object.DestroyImmediate(base.gameObject);
			return;
		}
		if (m_Achievements != null)
		{
			foreach (SSocialLayerInfo info in m_Achievements)
			{
				// For a repeated id the first entry is kept; later ones only log a warning.
				if (!m_IndexedAchievements.ContainsKey(info.id))
				{
					m_IndexedAchievements.Add(info.id, info);
				}
				else
				{
					Debug.LogWarning("Duplicate achievement:" + info.id);
				}
			}
		}
		if (m_Leaderboards != null)
		{
			foreach (SSocialLayerInfo info in m_Leaderboards)
			{
				if (!m_IndexedLeaderboards.ContainsKey(info.id))
				{
					m_IndexedLeaderboards.Add(info.id, info);
				}
				else
				{
					Debug.LogWarning("Duplicate leaderboard:" + info.id);
				}
			}
		}
	}

	public static void UnlockAchievement(string id)
	{
		SSocialLayerInfo value;
		if (!m_IndexedAchievements.TryGetValue(id, out value))
		{
			return;
		}
		OpenFeintInterface.UnlockAchievement(value.openfeintID);
		GameCenterInterface.ReportAchievement(value.gamecenterID);
		// Convert.ToInt32 parses papayaID as decimal text, throws on text that is not a number,
		// and turns null into 0.
		PapayaInterface.UnlockAchievement(Convert.ToInt32(value.papayaID));
		PlayerPrefs.SetFloat("ACHV-" + id, 100f);
	}

	public static float GetAchievement(string id)
	{
		return PlayerPrefs.GetFloat("ACHV-" + id, 0f);
	}

	public static bool IsSocialWindowOpen()
	{
		return GameCenterInterface.IsWindowOpen();
	}

	public static void UpdateAchievement(string id, float progress)
	{
		// Only exactly 100 counts as completion and goes through the unlock path. A progress of
		// 99.9 updates only OpenFeintInterface, GameCenterInterface and PlayerPrefs, because this
		// path never reaches PapayaInterface.
		if (progress == 100f)
		{
			UnlockAchievement(id);
			return;
		}
		SSocialLayerInfo value;
		if (!m_IndexedAchievements.TryGetValue(id, out value))
		{
			return;
		}
		OpenFeintInterface.UpdateAchievement(value.openfeintID, progress);
		GameCenterInterface.ReportAchievement(value.gamecenterID, progress);
		PlayerPrefs.SetFloat("ACHV-" + id, progress);
	}

	public static void ReportScore(string leaderboard, int score)
	{
		SSocialLayerInfo value;
		if (m_IndexedLeaderboards.TryGetValue(leaderboard, out value))
		{
			OpenFeintInterface.ReportScore(score, value.openfeintID.ToString());
			GameCenterInterface.ReportScore(score, value.gamecenterID);
			PapayaInterface.SetScore(score, value.papayaID);
		}
	}

	public static string GetAlias()
	{
		// Uses the OpenFeintInterface alias when that layer is logged on, and otherwise the
		// PapayaInterface alias, which may be empty.
		return (!OpenFeintInterface.IsLoggedOn()) ? PapayaInterface.GetAlias() : OpenFeintInterface.GetAlias();
	}
}
