/*
 * On Success, fires if this object lies within m_SuccessProximity of the success position reported
 * by listeners.
 */
using UnityEngine;

[AddComponentMenu("Achievements/AchievementSuccessProximity")]
public class AchievementSuccessProximity : Achievement
{
	/// <summary>
	/// Squared and compared with sqrMagnitude, so 5 means a squared distance under 25.
	/// </summary>
	public float m_SuccessProximity = 5.0f;

	private float m_Progress = 100.0f;

	//Subscribes to Success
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
		//Get success point
		Vector3 successPos = Vector3.zero;
		// If no listener answers, the position stays at the origin.
		Messenger<Vector3>.BroadcastToAllListeners("GetSuccessPosition", ref successPos);

		//Check proximity
		if ( (successPos - transform.position).sqrMagnitude < (m_SuccessProximity * m_SuccessProximity))
		{
			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_Achievement, ref m_Progress);
		}
	}
}
