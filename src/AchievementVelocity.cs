/*
 * Polls this object's velocity every 0.1 seconds from Awake. It broadcasts on each poll where the
 * value is at least m_VelocityThreshold, so it repeats while the speed stays high.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Achievements/AchievementVelocity")]
public class AchievementVelocity : Achievement
{
    public float m_VelocityThreshold = 120.0f;
    
    private float m_Progress = 100.0f;
    private Box2DHelpers.MessageArgs<float> m_Args = new Box2DHelpers.MessageArgs<float>();

	void Awake()
	{
		StartCoroutine(CheckVelocity());
	}
	
	IEnumerator CheckVelocity()
	{
		while (true)
		{
	        // Cleared on each poll so an unanswered OnGetVelocity cannot reuse the previous
	        // reading.
	        m_Args.Value = 0.0f;
	        SendMessage("OnGetVelocity", m_Args);
	        float CurrentVelocity = m_Args.Value;
	        
	        if (CurrentVelocity >= m_VelocityThreshold)
	        {
	            Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_Achievement, ref m_Progress);
	        }

			//Support frames below 10
			yield return new WaitForSeconds(0.1f);
		}
	}
}
