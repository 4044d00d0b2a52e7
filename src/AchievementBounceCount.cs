/*
 * Fires its achievement once enough distinct non-trigger collisions fall inside a sliding time
 * window. HandleCollision drops trigger hits, repeat hits on the same collider root and hits that
 * come too soon after the last one. It then keeps a list of recent timestamps and broadcasts when
 * the list reaches m_NumberOfBounces.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Achievements/AchievementBounceCount")]
public class AchievementBounceCount : Achievement
{
	public int m_NumberOfBounces = 6;
	public float m_TimelimitForBounces = 3;
	public float m_MinTimeBetweenBounces = 0.01f;
	public bool m_DiffObjectsRequired = true;

	private float m_Progress = 100.0f;
	private float m_LastBounceTime = float.MaxValue;
	private GameObject m_LastBounceObject;
	private ArrayList m_BounceList = new ArrayList();

	/// <summary>
	/// Climbs while the parent also has a collider, so hits on child colliders of one compound
	/// object count as the same object.
	/// </summary>
	private GameObject FindParentWithCollider(GameObject CurrentObject)
	{
		if(CurrentObject.transform.parent &&
			CurrentObject.transform.parent.gameObject.collider)
		{
			return FindParentWithCollider(CurrentObject.transform.parent.gameObject);
		}
		return CurrentObject;
	}

	private void HandleCollision(GameObject collideObj) 
	{
		if (collideObj.collider && 
			collideObj.collider.isTrigger)
		{
			return;
		}

		float timestamp = Time.time;

		GameObject ParentWithCollider = FindParentWithCollider(collideObj);
		//Don't count objects that hit the same obj again and again
		if (m_DiffObjectsRequired && 
			ParentWithCollider == m_LastBounceObject)
		{
			return;
		}

		//Check that two bounces that occur on the same frame don't count
		if (m_LastBounceTime != float.MaxValue && 
			timestamp - m_LastBounceTime < m_MinTimeBetweenBounces)
		{
			return;
		}

		m_LastBounceObject = ParentWithCollider;
		m_LastBounceTime = timestamp;

		//Get rid of old timestamps.  Assumes that time is increasing...
		for (int i = m_BounceList.Count - 1; i >= 0; --i)
		{
			float last = (float)(m_BounceList[i]);
			if (timestamp - last > m_TimelimitForBounces)
			{
				// Timestamps are appended in order, so the newest stale entry marks everything
				// before it as stale too. With limit 3, list [1,2,5] and time 6, index 1 (age 4)
				// removes entries 0 and 1.
				m_BounceList.RemoveRange(0, i + 1);
				break;
			}
		}

		m_BounceList.Add(timestamp);

		//Victory!
		if (m_BounceList.Count >= m_NumberOfBounces)
		{
			// The list is not cleared, so each further qualifying bounce inside the window
			// broadcasts again.
			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_Achievement, ref m_Progress);
		}
	}
}
