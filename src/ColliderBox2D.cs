/*
 * Mirrors a GameObject's colliders into a Box2D body that follows the transform. Start builds the
 * body and a Scale message rebuilds it. Each FixedUpdate pushes the transform's position and z
 * angle into the body. A DestroyBody message only sets a flag, and the body is removed on the next
 * FixedUpdate or in OnDestroy.
 */
using UnityEngine;
using Box2DX.Dynamics;
using Box2DX.Common;

[RequireComponent(typeof(Collider))]
public class ColliderBox2D : MonoBehaviour
{
    private Body m_Body;

    public bool m_UseChildren = true;
    public float m_ExtraBounciness = 0;

    private bool m_Destroy = false;

    private void Awake()
    {
        // Tells other components on the object that Box2D is in use, with no receiver required.
        if (null != PhysicsWorld.m_Inst) SendMessage("PhysicsOveride", SendMessageOptions.DontRequireReceiver);
    }

    // Use this for initialization
    void Start()
    {
        CreateBody();
    }

    private void CreateBody()
    {
        if(null == PhysicsWorld.m_Inst) return;
        // A rebuild destroys the previous body first, so each component holds only one body.
        if (null != m_Body) PhysicsWorld.m_Inst.m_World.DestroyBody(m_Body);

        m_Body = Box2DHelpers.CreateBodyFromObject(this.gameObject, m_UseChildren, m_ExtraBounciness);
    }

    private void Scale(float Scale)
    {
        CreateBody();
    }

    private void DestroyBody()
    {
        m_Destroy = true;
    }

    private void DestroyBodyReal()
    {
        if (null != m_Body) PhysicsWorld.m_Inst.m_World.DestroyBody(m_Body);
        m_Body = null;
    }

    private void OnDestroy()
    {
        DestroyBodyReal();
    }

    void FixedUpdate()
    {
        // Synchonise with position
        if (m_Destroy)
        {
            DestroyBodyReal();
        }
        else if (null != m_Body)
        {
            //Position
            Vec2 Pos = new Vec2(transform.position.x, transform.position.y);
            
            float angle = 0;
            Vector3 axis = Vector3.zero;

            transform.rotation.ToAngleAxis(out angle, out axis);

            angle = (angle * Mathf.Deg2Rad) * axis.z;
            if(angle == float.PositiveInfinity || angle == float.NegativeInfinity) angle = 0;

            float BodyAngle = m_Body.GetAngle();

            // SetXForm runs only when the position or angle differs, using exact float comparison.
            if (Pos != m_Body.GetPosition() ||
                BodyAngle != angle)
            {
                m_Body.SetXForm(Pos, angle);
            }
        }
    }

    void SetTrigger(bool trigger)
    {
        if(null == m_Body) return;
        // Only the first shape in the body's list gets the sensor flag.
        m_Body.GetShapeList().SetSensor(trigger);
    }

    void OnDrawGizmosSelected()
    {
        if (null == m_Body) return;

        Color ShapeColor = Color.red;
        ShapeColor.a = .6f;

        Box2DHelpers.DrawShape(m_Body, ShapeColor);
    }
}
