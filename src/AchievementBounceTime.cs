/*
 * Fires when a non-trigger collision comes more than m_TimeBetweenBounces seconds after the
 * previous one.
 */
using UnityEngine;

[AddComponentMenu("Achievements/AchievementBounceTime")]
public class AchievementBounceTime : Achievement
{
	public float m_TimeBetweenBounces = 6.0f;

	private float m_Progress = 100.0f;
	/// <summary>
	/// The first hit only records its time, because MaxValue makes the difference negative.
	/// </summary>
	private float m_LastBounceTime = float.MaxValue;

	private void HandleCollision(GameObject collideObj) 
	{
		if (collideObj.collider && 
			collideObj.collider.isTrigger)
		{
			return;
		}

		float timestamp = Time.time;

		//Victory!
		if (timestamp - m_LastBounceTime > m_TimeBetweenBounces)
		{
			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_Achievement, ref m_Progress);
		}
		
		m_LastBounceTime = timestamp;
	}
}
