/*
 * A trigger zone that pushes objects inside it with m_Force rotated by the zone's rotation. Only x
 * and y are sent, and at most one push goes out per PhysicsWorld step. Once PhysicsOveride is
 * received, trigger contacts push nothing.
 */
using UnityEngine;

public class WindForce : MonoBehaviour
{
	public Vector3			m_Force = new Vector3(0, 50, 0);

	Vector3 m_AdjustedForce;
	uint	m_LastTimeApplied;
	bool	m_PhysicsOverride;

	void Awake()
	{
		// The force is computed once here, so rotating the zone later does not change it.
		CalcForce();
	}

	void PhysicsOveride()
	{
		m_PhysicsOverride = true;
	}

	void CalcForce()
	{
		Quaternion Rot = transform.rotation;
		// A rotation with no x, y or z part is replaced by identity whatever its w, so the force
		// keeps its direction.
		if (Rot.x == 0.0f && Rot.y == 0.0f && Rot.z == 0.0f )
		{
			Rot = Quaternion.identity;
		}

		m_AdjustedForce = Rot * m_Force;
	}

	void OnTriggerStay(Collider CollidingObject)
	{
		if (!m_PhysicsOverride)
		{
			HandleTrigger(CollidingObject.gameObject);
		}
	}

	void HandleTrigger(GameObject Obj)
	{
		// The step number stops several contacts in one step from adding the force more than once.
		// With no PhysicsWorld instance, the force is sent on every call.
		if (null == PhysicsWorld.m_Inst || PhysicsWorld.m_Inst.m_Step != m_LastTimeApplied)
		{
			Obj.SendMessage("OnAddForce", new Vector2(m_AdjustedForce.x, m_AdjustedForce.y));
			if( null != PhysicsWorld.m_Inst )
			{
				m_LastTimeApplied = PhysicsWorld.m_Inst.m_Step;
			}
		}
	}

	void OnDrawGizmosSelected()
	{
		if (m_AdjustedForce == Vector3.zero)
		{
			CalcForce();
		}
		Vector3 AdjustedForce = m_AdjustedForce;
		AdjustedForce.Normalize();

		// Draws the force direction as a ray 3 units long, with two 1.25-long head lines turned 20
		// degrees off the reverse direction.
		float Angle = 20.0f;
		float Length = 1.25f;

		Vector3 Left = Quaternion.LookRotation(AdjustedForce) * Quaternion.Euler(0.0f, 180.0f + Angle, 0.0f) * new Vector3(0, 0, 1);
		Vector3 Right = Quaternion.LookRotation(AdjustedForce) * Quaternion.Euler(0.0f, 180.0f - Angle, 0.0f) * new Vector3(0, 0, 1);
		AdjustedForce *= 3.0f;
		Debug.DrawRay(transform.position, AdjustedForce);
		Debug.DrawRay(transform.position + AdjustedForce, Left * Length);
		Debug.DrawRay(transform.position + AdjustedForce, Right * Length);
	}
}
