/*
 * On entering any trigger, fires if current fuel equals starting fuel.
 */
using UnityEngine;
using System;

[AddComponentMenu("Achievements/AchievementOcean")]
public class AchievementOcean : Achievement
{
	public void OnTriggerEnter(Collider CollidingObj)
	{
		float StartingFuel = 0.0f;
		float CurrentFuel = 0.0f;
		
		Messenger<float>.BroadcastToAllListeners("GetStartingFuel", ref StartingFuel);
		Messenger<float>.BroadcastToAllListeners("GetFuel", ref CurrentFuel);
		
		// Exact comparison, so any fuel change blocks it. If neither query is answered, both stay
		// 0 and it still fires.
		if (CurrentFuel == StartingFuel)
		{	
			//We entered the ocean uninflated!
			float Progress = 100.0f;
			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_Achievement, ref Progress);
		}
	}	
}
