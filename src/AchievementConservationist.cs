/*
 * On Success, asks listeners for starting and current fuel, and fires when the remaining fraction
 * is at least m_Percent.
 */
using UnityEngine;

[AddComponentMenu("Achievements/AchievementConservationist")]
public class AchievementConservationist : Achievement
{
	/// <summary>
	/// A fraction, not a percent: the default 1.0 requires that all starting fuel still remain.
	/// </summary>
	public float m_Percent = 1.0f;

	private float m_Progress = 100.0f;

	//Subscribes to Success message
	void OnEnable()
	{
		Messenger.AddListener(this.gameObject, "Success", OnSuccess);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(this.gameObject, "Success", OnSuccess);
	}	

	void OnSuccess()
	{
		//Get starting fuel
		float StartingFuel = 0.0f;
		Messenger<float>.BroadcastToAllListeners("GetStartingFuel", ref StartingFuel);
		//Get current fuel
		float CurrentFuel = 0.0f;
		Messenger<float>.BroadcastToAllListeners("GetFuel", ref CurrentFuel);

		//Compute percent
		float Percent = CurrentFuel / StartingFuel;

		//Check
		if (Percent >= m_Percent)
		{
			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_Achievement, ref m_Progress);
		}
	}
}
