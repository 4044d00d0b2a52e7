// Stand-in for the Box2DX 2D physics library, written from the game's calls: World, Body, BodyDef, MassData, contact listener.
using System.Collections.Generic;
using Box2DX.Common;
using Box2DX.Collision;

namespace Box2DX.Dynamics
{
    public struct MassData
    {
        public float Mass;
        public Vec2 Center;
        public float I;
    }

    public class BodyDef
    {
        public MassData MassData;
        public Vec2 Position;
        public float Angle;
    }

    public class ContactPoint
    {
        public Shape Shape1;
        public Shape Shape2;
    }

    public abstract class ContactListener
    {
        public virtual void Add(ContactPoint point) { }
        public virtual void Persist(ContactPoint point) { }
    }

    // A rigid body placed by its origin; it moves and turns about its mass centre (body space). Mass 0 makes it static.
    public class Body
    {
        internal World m_World;
        internal Vec2 m_Position, m_Velocity, m_Force, m_LocalCenter;
        internal float m_Angle, m_AngularVelocity, m_Torque;
        internal float m_Mass, m_I, m_InvMass, m_InvI;
        private Shape m_ShapeList;
        private object m_UserData;

        internal Body(BodyDef def, World world)
        {
            m_World = world;
            m_Position = def.Position;
            m_Angle = def.Angle;
            SetMass(def.MassData);
        }

        // New shapes go to the end of the list, so GetShapeList gives the first one created.
        public Shape CreateShape(ShapeDef def)
        {
            Shape NewShape = def.Create();
            NewShape.m_Body = this;
            NewShape.m_Density = def.Density;
            NewShape.m_Friction = def.Friction;
            NewShape.m_Restitution = def.Restitution;
            NewShape.m_Sensor = def.IsSensor;
            if (null == m_ShapeList) m_ShapeList = NewShape;
            else
            {
                Shape Last = m_ShapeList;
                while (null != Last.m_Next) Last = Last.m_Next;
                Last.m_Next = NewShape;
            }
            return NewShape;
        }

        public Shape GetShapeList() { return m_ShapeList; }

        // Mass, centre and inertia about the centre from the shapes' densities and areas.
        public void SetMassFromShapes()
        {
            MassData Data = new MassData();
            for (Shape s = m_ShapeList; null != s; s = s.m_Next)
            {
                float Mass, Inertia;
                Vec2 Center;
                s.ComputeMass(out Mass, out Center, out Inertia);
                Data.Mass += Mass;
                Data.Center += Mass * Center;
                Data.I += Inertia;
            }
            if (Data.Mass > 0f)
            {
                Data.Center = (1f / Data.Mass) * Data.Center;
                Data.I -= Data.Mass * Vec2.Dot(Data.Center, Data.Center);
            }
            SetMass(Data);
        }

        public void SetMass(MassData data)
        {
            m_Mass = data.Mass > 0f ? data.Mass : 0f;
            m_LocalCenter = data.Center;
            m_I = data.I > 0f ? data.I : 0f;
            m_InvMass = m_Mass > 0f ? 1f / m_Mass : 0f;
            m_InvI = m_Mass > 0f && m_I > 0f ? 1f / m_I : 0f;
            if (0f == m_Mass)
            {
                m_Velocity = m_Force = Vec2.Zero;
                m_AngularVelocity = m_Torque = 0f;
            }
        }

        public float GetMass() { return m_Mass; }
        public float GetInertia() { return m_I; }
        public Vec2 GetLocalCenter() { return m_LocalCenter; }

        public void ApplyForce(Vec2 force, Vec2 point)
        {
            if (0f == m_InvMass) return;
            m_Force += force;
            m_Torque += Cross(point - GetWorldCenter(), force);
        }

        public void ApplyImpulse(Vec2 impulse, Vec2 point)
        {
            if (0f == m_InvMass) return;
            m_Velocity += m_InvMass * impulse;
            m_AngularVelocity += m_InvI * Cross(point - GetWorldCenter(), impulse);
        }

        public Vec2 GetLinearVelocity() { return m_Velocity; }
        public void SetLinearVelocity(Vec2 v) { m_Velocity = v; }
        public float GetAngularVelocity() { return m_AngularVelocity; }
        public void SetAngularVelocity(float w) { m_AngularVelocity = w; }

        public Vec2 GetPosition() { return m_Position; }
        public float GetAngle() { return m_Angle; }
        public XForm GetXForm() { return new XForm(m_Position, m_Angle); }

        public void SetXForm(Vec2 position, float angle)
        {
            m_Position = position;
            m_Angle = angle;
        }

        public Vec2 GetWorldPoint(Vec2 localPoint) { return Common.Math.Mul(GetXForm(), localPoint); }
        public Vec2 GetWorldCenter() { return GetWorldPoint(m_LocalCenter); }

        public void SetUserData(object data) { m_UserData = data; }
        public object GetUserData() { return m_UserData; }

        internal static float Cross(Vec2 a, Vec2 b) { return a.X * b.Y - a.Y * b.X; }
    }

    public class World
    {
        // Below this approach speed a contact does not bounce, so resting bodies settle.
        private const float BounceThreshold = 1f;

        private AABB m_Bounds;
        private Vec2 m_Gravity;
        private ContactListener m_Listener;
        private List<Body> m_Bodies = new List<Body>();
        private HashSet<(Shape, Shape)> m_Touching = new HashSet<(Shape, Shape)>();

        // doSleep is taken but there is no sleeping.
        public World(AABB worldAABB, Vec2 gravity, bool doSleep)
        {
            m_Bounds = worldAABB;
            m_Gravity = gravity;
        }

        public void SetContactListener(ContactListener listener) { m_Listener = listener; }

        public Body CreateBody(BodyDef def)
        {
            Body NewBody = new Body(def, this);
            m_Bodies.Add(NewBody);
            return NewBody;
        }

        public void DestroyBody(Body body)
        {
            if (body.m_World != this) return;
            body.m_World = null;
            m_Bodies.Remove(body);
            m_Touching.RemoveWhere(pair => pair.Item1.GetBody() == body || pair.Item2.GetBody() == body);
        }

        // Bodies outside the world bounds are frozen: not moved and not collided.
        private bool InBounds(Body b)
        {
            Vec2 p = b.m_Position;
            return p.X >= m_Bounds.LowerBound.X && p.Y >= m_Bounds.LowerBound.Y && p.X <= m_Bounds.UpperBound.X && p.Y <= m_Bounds.UpperBound.Y;
        }

        // Moves the dynamic bodies, then finds touching shapes of different bodies (at least one dynamic),
        // reports new (Add) and lasting (Persist) contacts, then separates and bounces non-sensor pairs.
        // As in Box2D, the listener runs before the solver, so it still sees the velocities of the impact.
        public void Step(float dt, int velocityIterations, int positionIterations)
        {
            List<Body> Bodies = new List<Body>();
            foreach (Body b in m_Bodies) if (InBounds(b)) Bodies.Add(b);

            foreach (Body b in Bodies)
            {
                if (0f == b.m_InvMass) continue;
                b.m_Velocity += dt * (m_Gravity + b.m_InvMass * b.m_Force);
                b.m_AngularVelocity += dt * b.m_InvI * b.m_Torque;
                // The centre moves with the velocity and the body turns about it.
                Vec2 Center = b.GetWorldCenter() + dt * b.m_Velocity;
                b.m_Angle += dt * b.m_AngularVelocity;
                b.m_Position += Center - b.GetWorldCenter();
                b.m_Force = Vec2.Zero;
                b.m_Torque = 0f;
            }

            HashSet<(Shape, Shape)> Touching = new HashSet<(Shape, Shape)>();
            List<ContactPoint> Added = new List<ContactPoint>(), Persisted = new List<ContactPoint>();
            List<(Shape, Shape, Vec2, float, Vec2)> Solid = new List<(Shape, Shape, Vec2, float, Vec2)>();
            for (int i = 0; i < Bodies.Count; ++i)
            {
                for (int j = i + 1; j < Bodies.Count; ++j)
                {
                    Body b1 = Bodies[i], b2 = Bodies[j];
                    if (0f == b1.m_InvMass && 0f == b2.m_InvMass) continue;
                    for (Shape s1 = b1.GetShapeList(); null != s1; s1 = s1.GetNext())
                    {
                        for (Shape s2 = b2.GetShapeList(); null != s2; s2 = s2.GetNext())
                        {
                            Vec2 Normal, Point;
                            float Separation;
                            if (!Collide.Test(s1, b1.GetXForm(), s2, b2.GetXForm(), out Normal, out Separation, out Point)) continue;

                            if (!s1.IsSensor && !s2.IsSensor) Solid.Add((s1, s2, Normal, Separation, Point));

                            ContactPoint Contact = new ContactPoint();
                            Contact.Shape1 = s1;
                            Contact.Shape2 = s2;
                            Touching.Add((s1, s2));
                            (m_Touching.Contains((s1, s2)) ? Persisted : Added).Add(Contact);
                        }
                    }
                }
            }
            m_Touching = Touching;

            if (null != m_Listener)
            {
                // A callback may destroy bodies; their later contacts are skipped.
                foreach (ContactPoint c in Added) if (Alive(c.Shape1, c.Shape2)) m_Listener.Add(c);
                foreach (ContactPoint c in Persisted) if (Alive(c.Shape1, c.Shape2)) m_Listener.Persist(c);
            }
            foreach ((Shape s1, Shape s2, Vec2 Normal, float Separation, Vec2 Point) in Solid)
            {
                if (Alive(s1, s2)) Resolve(s1, s2, Normal, Separation, Point);
            }
        }

        private bool Alive(Shape s1, Shape s2)
        {
            return s1.GetBody().m_World == this && s2.GetBody().m_World == this;
        }

        // Pushes the bodies apart along the normal (by inverse mass) and applies, at the contact point, a bounce
        // impulse with the larger restitution of the two shapes, plus Coulomb friction with the geometric mean of
        // their frictions. Both change linear and angular velocity, as in Box2D.
        private static void Resolve(Shape s1, Shape s2, Vec2 n, float separation, Vec2 point)
        {
            Body b1 = s1.GetBody(), b2 = s2.GetBody();
            float InvSum = b1.m_InvMass + b2.m_InvMass;
            // A callback may have made both bodies static.
            if (0f == InvSum) return;
            b1.m_Position += (separation * b1.m_InvMass / InvSum) * n;
            b2.m_Position += (-separation * b2.m_InvMass / InvSum) * n;

            Vec2 r1 = point - b1.GetWorldCenter(), r2 = point - b2.GetWorldCenter();
            Vec2 Relative = b2.m_Velocity + Cross(b2.m_AngularVelocity, r2) - b1.m_Velocity - Cross(b1.m_AngularVelocity, r1);
            float vn = Vec2.Dot(Relative, n);
            if (vn >= 0f) return;
            float Restitution = -vn > BounceThreshold ? System.Math.Max(s1.m_Restitution, s2.m_Restitution) : 0f;
            float jn = -(1f + Restitution) * vn / EffectiveInverseMass(b1, r1, b2, r2, n);

            Vec2 t = new Vec2(-n.Y, n.X);
            float Friction = (float)System.Math.Sqrt(s1.m_Friction * s2.m_Friction);
            float jt = System.Math.Clamp(-Vec2.Dot(Relative, t) / EffectiveInverseMass(b1, r1, b2, r2, t), -Friction * jn, Friction * jn);

            Vec2 Impulse = jn * n + jt * t;
            b1.m_Velocity -= b1.m_InvMass * Impulse;
            b1.m_AngularVelocity -= b1.m_InvI * Body.Cross(r1, Impulse);
            b2.m_Velocity += b2.m_InvMass * Impulse;
            b2.m_AngularVelocity += b2.m_InvI * Body.Cross(r2, Impulse);
        }

        // invMass + invI * (r x d)^2 of both bodies, along the direction d.
        private static float EffectiveInverseMass(Body b1, Vec2 r1, Body b2, Vec2 r2, Vec2 d)
        {
            float c1 = Body.Cross(r1, d), c2 = Body.Cross(r2, d);
            return b1.m_InvMass + b1.m_InvI * c1 * c1 + b2.m_InvMass + b2.m_InvI * c2 * c2;
        }

        // w x r.
        private static Vec2 Cross(float w, Vec2 r) { return new Vec2(-w * r.Y, w * r.X); }
    }
}
