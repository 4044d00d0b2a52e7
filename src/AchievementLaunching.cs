/*
 * Maps the launch mode carried by the Launching message to one of two achievement ids.
 */
using UnityEngine;

[AddComponentMenu("Achievements/AchievementLaunching")]
public class AchievementLaunching : Achievement
{
	/// <summary>
	/// Id sent for ELaunchMode.Maximum. The inherited m_Achievement is sent for Minimum, and any
	/// other mode sends nothing.
	/// </summary>
	public int m_AchievementMax = 0;

	private float m_Progress = 100.0f;

	//Subscribes to Launching message
	void OnEnable()
	{
		Messenger<PlayerInput.ELaunchMode>.AddListener(this.gameObject, "Launching", OnLaunching);
	}

	void OnDisable()
	{
		Messenger<PlayerInput.ELaunchMode>.RemoveListener(this.gameObject, "Launching", OnLaunching);
	}

	void OnLaunching(ref PlayerInput.ELaunchMode Mode)
	{
		if (Mode == PlayerInput.ELaunchMode.Maximum)
		{
			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_AchievementMax, ref m_Progress);
		}
		else if (Mode == PlayerInput.ELaunchMode.Minimum)
		{
			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_Achievement, ref m_Progress);
		}
	}
}
