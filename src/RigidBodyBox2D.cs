/*
 * Lets a Box2D body drive a Unity Rigidbody. Awake makes the Unity body kinematic and Start builds
 * the Box2D body from the object's own collider. Each FixedUpdate copies the position and z angle
 * back and applies queued impulses. Other components use SendMessage to add forces and impulses,
 * toggle kinematic mode, and query velocity or kinematic state through MessageArgs. Kinematic mode
 * is emulated by zeroing the Box2D mass.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Box2DX.Dynamics;
using Box2DX.Common;

[RequireComponent(typeof(Rigidbody))]
public class RigidBodyBox2D : MonoBehaviour
{
    /// <summary>
    /// Force is the impulse, and Location is a body-local point, with zero meaning the body origin.
    /// </summary>
    public struct SImpulse
    {
        public Vector2 Force;
        public Vector2 Location;

        public SImpulse(Vector2 force, Vector2 location)
        {
            Force = force;
            Location = location;
        }

        public SImpulse(Vector2 force)
        {
            Force = force;
            Location = Vector2.zero;
        }
    }

    private Body m_Body;

    private float m_PreviousMass = 0;
    private float m_PreviousInertia = 0;
    private bool m_Kinematic = false;

    private Vec2 m_StoredVelocity;
    private Single m_StoredAngular;

    public float m_ExtraBounciness = 0;
    
    private List<SImpulse> m_Impulses = new List<SImpulse>();

    void Awake()
    {
        if (null != PhysicsWorld.m_Inst)
        {
            SendMessage("PhysicsOveride");
            // Unity's own physics is stopped, so only the Box2D result moves the object.
            rigidbody.isKinematic = true;
        }
    }

	// Use this for initialization
	void Start () {

        if (null == PhysicsWorld.m_Inst)
        {
            Debug.LogWarning("No Box2D world defined");
            return;
        }

        m_Body = Box2DHelpers.CreateBodyFromObject(this.gameObject, false, m_ExtraBounciness);

        // Replays a kinematic request that arrived before the body existed.
        if(m_Kinematic) OnSetKinematic(m_Kinematic);
	}

    void OnDestroy()
    {
        if (null != m_Body) PhysicsWorld.m_Inst.m_World.DestroyBody(m_Body);
        m_Body = null;
    }

    void OnAddImpulse(SImpulse Impulse)
    {
        // While kinematic, impulses are dropped rather than queued.
        if (m_Kinematic) return;
        
        //Boost a little
        Impulse.Force.y *= 1.15f;

        m_Impulses.Add(Impulse);
    }

    void OnAddForce(Vector2 Force)
    {
        if (null == m_Body || m_Kinematic) return;

        // The force is applied at the centre of mass, so it adds no torque.
        m_Body.ApplyForce(new Vec2(Force.x,Force.y), m_Body.GetWorldCenter());
    }

    /// <summary>
    /// Kinematic is emulated with mass 0, about the same mass centre. The mass, inertia and velocity
    /// from before are kept so they can be restored. A body that starts with zero mass is never given one.
    /// </summary>
    void OnSetKinematic(bool Kinematic)
    {
        m_Kinematic = Kinematic;
        if (null == m_Body) return;

        if (Kinematic && m_Body.GetMass() > 0f)
        {
            m_PreviousMass = m_Body.GetMass();
            m_PreviousInertia = m_Body.GetInertia();

            m_StoredVelocity = m_Body.GetLinearVelocity();
            m_StoredAngular = m_Body.GetAngularVelocity();

            MassData Data = new MassData();
            Data.Center = m_Body.GetLocalCenter();
            Data.Mass = 0;
            m_Body.SetMass(Data);
        }
        else if (!Kinematic && m_PreviousMass > 0f)
        {
            MassData Data = new MassData();
            Data.Mass = m_PreviousMass;
            Data.Center = m_Body.GetLocalCenter();
            Data.I = m_PreviousInertia;

            m_Body.SetMass(Data);
        }
    }

    /// <summary>
    /// The stored velocities are the ones saved when the body was last made kinematic.
    /// </summary>
    void RestoreMotion()
    {
        if (null == m_Body) return;

        if (!m_Kinematic)
        {
            m_Body.SetLinearVelocity(m_StoredVelocity);
            m_Body.SetAngularVelocity(m_StoredAngular);
        }
    }

    void OnGetAngularVelocity(Box2DHelpers.MessageArgs<float> Args)
    {
        if (null == m_Body) return;
        Args.Value = m_Body.GetAngularVelocity();
    }

    void OnGetVelocity(Box2DHelpers.MessageArgs<float> Args)
    {
        if (null == m_Body) return;
        // Reports speed, the length of the linear velocity.
        Args.Value = m_Body.GetLinearVelocity().Length();
    }

    void OnGetKinematic(Box2DHelpers.MessageArgs<bool> Args)
    {
        if (null == m_Body) return;
        // Zero mass counts as kinematic whatever m_Kinematic says. Args keeps its value when there
        // is no body.
        Args.Value = m_Body.GetMass() == 0;
    }

	// Update is called once per frame
	void FixedUpdate () {

        if (null == m_Body) return;

        // While kinematic, the Rigidbody is not synced and queued impulses wait.
        if (!m_Kinematic)
        {
            //Sync position, with depth
            rigidbody.MovePosition(new Vector3(m_Body.GetPosition().X, m_Body.GetPosition().Y, rigidbody.position.z));
            rigidbody.MoveRotation(Quaternion.AngleAxis(m_Body.GetAngle() * Mathf.Rad2Deg, Vector3.forward));

            foreach(SImpulse s in m_Impulses)
            {
                //Apply impulse relative to object pivot
                Vec2 worldPoint = m_Body.GetWorldPoint(new Vec2(s.Location.x, s.Location.y));

                m_Body.ApplyImpulse(new Vec2(s.Force.x, s.Force.y), worldPoint);
            }
            // Clearing the queue means each impulse is applied only once.
            m_Impulses.Clear();
        }
	}

    void OnDrawGizmosSelected()
    {
        if (null == m_Body) return;

        Color ShapeColor = Color.yellow;
        ShapeColor.a = .6f;

        Box2DHelpers.DrawShape(m_Body, ShapeColor);
    }
}
