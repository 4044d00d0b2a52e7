/*
 * Forwards scores, achievements and social screens to PPY through static methods. Each call does
 * nothing unless m_Init is set and the player runs on Android, and in that case GetAlias returns
 * an empty string. While enabled, the component listens for a "DoneLoading" message on its own
 * GameObject and logs from DelayedInit when it arrives.
 */
using UnityEngine;

public class PapayaInterface : MonoBehaviour
{
	private static bool m_Init;

	private void Awake()
	{
	}

	private void OnEnable()
	{
		// Added in OnEnable and removed in OnDisable, so a disabled object receives no DoneLoading
		// message.
		Messenger.AddListener(base.gameObject, "DoneLoading", OnDoneLoading);
	}

	private void OnDisable()
	{
		Messenger.RemoveListener(base.gameObject, "DoneLoading", OnDoneLoading);
	}

	private void OnDoneLoading()
	{
		Debug.Log("DoneLoading scene!!");
		DelayedInit();
	}

	private void DelayedInit()
	{
		Debug.Log("Loading Papaya");
	}

	public static void SetScore(int TotalScore, string leaderboard)
	{
		if (m_Init && Application.platform == RuntimePlatform.Android)
		{
			PPY.SetScore(TotalScore, leaderboard);
		}
	}

	public static void UpdateScore(int DeltaScore, string leaderboard)
	{
		if (m_Init && Application.platform == RuntimePlatform.Android)
		{
			PPY.UpdateScore(DeltaScore, leaderboard);
		}
	}

	public static void UnlockAchievement(int id)
	{
		if (m_Init && Application.platform == RuntimePlatform.Android)
		{
			// The id is passed both as a number and as its decimal text, so 7 is sent as 7 and
			// "7".
			PPY.UnlockAchievement(id, id.ToString(), "UnlockedPPY");
		}
	}

	public static void ShowSocial(int id)
	{
		if (m_Init && Application.platform == RuntimePlatform.Android)
		{
			PPY.ShowSocial(id);
		}
	}

	public static string GetAlias()
	{
		return (!m_Init || Application.platform != RuntimePlatform.Android) ? string.Empty : PPY.GetUser().name;
	}
}
