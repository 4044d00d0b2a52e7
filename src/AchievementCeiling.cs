/*
 * Broadcasts its achievement at full progress on every collision, trigger colliders included.
 */
using UnityEngine;
using System;

[AddComponentMenu("Achievements/AchievementCeiling")]
public class AchievementCeiling : Achievement
{
	void HandleCollision(GameObject collideObj) 
	{
		float Progress = 100.0f;

		Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_Achievement, ref Progress);
	}
}
