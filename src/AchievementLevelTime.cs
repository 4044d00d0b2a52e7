using UnityEngine;

[AddComponentMenu("Achievements/AchievementLevelTime")]
public class AchievementLevelTime : Achievement
{
	public float m_CompletionTime = 30.0f;

	private float m_Progress = 100.0f;
	/// <summary>
	/// MaxValue makes the elapsed time negative, so success without a launch never awards.
	/// </summary>
	private float m_StartTime = float.MaxValue;

	//Subscribes to Launching and Success messages
	void OnEnable()
	{
		Messenger<PlayerInput.ELaunchMode>.AddListener(this.gameObject, "Launching", OnLaunching);
		Messenger.AddListener(this.gameObject, "Success", OnSuccess);
	}

	void OnDisable()
	{
		Messenger<PlayerInput.ELaunchMode>.RemoveListener(this.gameObject, "Launching", OnLaunching);
		Messenger.RemoveListener(this.gameObject, "Success", OnSuccess);
	}

	void OnLaunching(ref PlayerInput.ELaunchMode LaunchMode)
	{
		m_StartTime = Time.time;
	}

	void OnSuccess()
	{
		//Record time at success
		float currentTime = Time.time;

		//Check the difference between this and the starting point
		if (currentTime - m_StartTime > m_CompletionTime)
		{
			//Give the achievement
			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_Achievement, ref m_Progress);
		}
	}
}
