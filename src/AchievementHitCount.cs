/*
 * Counts non-trigger collisions and fires each time the count reaches m_Hits.
 */
using UnityEngine;

[AddComponentMenu("Achievements/AchievementHitCount")]
public class AchievementHitCount : Achievement
{
	public int m_Hits;
	
	private float m_Progress = 100.0f;	
	private int m_Count;	

	void HandleCollision(GameObject collideObj) 
	{
		if (collideObj.collider && 
			collideObj.collider.isTrigger)
		{
			return;
		}

		m_Count++;
		if (m_Count >= m_Hits)
		{
			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_Achievement, ref m_Progress);
			// Resetting lets the achievement broadcast again after another m_Hits collisions.
			m_Count = 0;
		}
	}	
}
