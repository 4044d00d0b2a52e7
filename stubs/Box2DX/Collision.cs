// Stand-in for the Box2DX 2D physics library, written from the game's calls: AABB, shape definitions, shapes, overlap tests.
using Box2DX.Common;
using Box2DX.Dynamics;

namespace Box2DX.Collision
{
    public struct AABB
    {
        public Vec2 LowerBound;
        public Vec2 UpperBound;
    }

    public enum ShapeType
    {
        CircleShape,
        PolygonShape,
    }

    public abstract class ShapeDef
    {
        public float Density;
        public float Friction;
        public float Restitution;
        public bool IsSensor;

        internal abstract Shape Create();
    }

    public class CircleDef : ShapeDef
    {
        public Vec2 LocalPosition;
        public float Radius;

        internal override Shape Create() { return new CircleShape(LocalPosition, Radius); }
    }

    public class PolygonDef : ShapeDef
    {
        private Vec2[] m_Vertices = new Vec2[0];

        // A box of half extents hx, hy, turned by angle (radians) and centred on center, in body space.
        public void SetAsBox(float hx, float hy, Vec2 center, float angle)
        {
            XForm Frame = new XForm(center, angle);
            m_Vertices = new Vec2[] {
                Common.Math.Mul(Frame, new Vec2(-hx, -hy)), Common.Math.Mul(Frame, new Vec2(hx, -hy)),
                Common.Math.Mul(Frame, new Vec2(hx, hy)), Common.Math.Mul(Frame, new Vec2(-hx, hy)) };
        }

        internal override Shape Create() { return new PolygonShape((Vec2[])m_Vertices.Clone()); }
    }

    public abstract class Shape
    {
        internal Body m_Body;
        internal Shape m_Next;
        internal bool m_Sensor;
        internal float m_Density, m_Friction, m_Restitution;

        public bool IsSensor { get { return m_Sensor; } }

        public void SetSensor(bool sensor) { m_Sensor = sensor; }
        public Shape GetNext() { return m_Next; }
        public Body GetBody() { return m_Body; }
        public new abstract ShapeType GetType();

        // Mass, its centre and rotational inertia about the body origin.
        internal abstract void ComputeMass(out float mass, out Vec2 center, out float inertia);
    }

    public class CircleShape : Shape
    {
        private Vec2 m_LocalPosition;
        private float m_Radius;

        internal CircleShape(Vec2 localPosition, float radius)
        {
            m_LocalPosition = localPosition;
            m_Radius = radius;
        }

        public Vec2 GetLocalPosition() { return m_LocalPosition; }
        public float GetRadius() { return m_Radius; }
        public override ShapeType GetType() { return ShapeType.CircleShape; }

        internal override void ComputeMass(out float mass, out Vec2 center, out float inertia)
        {
            mass = m_Density * (float)System.Math.PI * m_Radius * m_Radius;
            center = m_LocalPosition;
            inertia = mass * (0.5f * m_Radius * m_Radius + Vec2.Dot(m_LocalPosition, m_LocalPosition));
        }
    }

    public class PolygonShape : Shape
    {
        private Vec2[] m_Vertices;

        internal PolygonShape(Vec2[] vertices) { m_Vertices = vertices; }

        /// <summary>
        /// GetCoreVertices below gives the polygon's own vertices in this stub, whereas Box2D's
        /// core vertices are the polygon shrunk inward by a small skin.
        /// </summary>
        public int VertexCount { get { return m_Vertices.Length; } }
        // Body-space vertices, counter-clockwise.
        public Vec2[] GetCoreVertices() { return m_Vertices; }
        public override ShapeType GetType() { return ShapeType.PolygonShape; }

        internal override void ComputeMass(out float mass, out Vec2 center, out float inertia)
        {
            float Area = 0, Second = 0;
            Vec2 Sum = Vec2.Zero;
            for (int i = 0; i < m_Vertices.Length; ++i)
            {
                Vec2 a = m_Vertices[i], b = m_Vertices[(i + 1) % m_Vertices.Length];
                float Cross = a.X * b.Y - a.Y * b.X;
                Area += 0.5f * Cross;
                Sum += Cross * (a + b);
                Second += Cross * (Vec2.Dot(a, a) + Vec2.Dot(a, b) + Vec2.Dot(b, b)) / 12f;
            }
            mass = m_Density * Area;
            center = (1f / (6f * Area)) * Sum;
            inertia = m_Density * Second;
        }
    }

    // Overlap tests between two placed shapes. The normal points from the first shape to the second;
    // separation is negative when they overlap.
    internal static class Collide
    {
        internal static bool Test(Shape a, XForm xa, Shape b, XForm xb, out Vec2 normal, out float separation, out Vec2 point)
        {
            if (a is CircleShape && b is CircleShape)
            {
                CircleShape ca = (CircleShape)a, cb = (CircleShape)b;
                Vec2 pa = Common.Math.Mul(xa, ca.GetLocalPosition()), pb = Common.Math.Mul(xb, cb.GetLocalPosition());
                Vec2 d = pb - pa;
                float Dist = d.Length();
                normal = Dist > 1e-6f ? (1f / Dist) * d : new Vec2(0, 1);
                separation = Dist - ca.GetRadius() - cb.GetRadius();
                point = pa + (ca.GetRadius() + 0.5f * separation) * normal;
            }
            else if (a is CircleShape)
            {
                bool Hit = CirclePolygon((CircleShape)a, xa, (PolygonShape)b, xb, out normal, out separation, out point);
                normal = -1f * normal;
                return Hit;
            }
            else if (b is CircleShape)
            {
                return CirclePolygon((CircleShape)b, xb, (PolygonShape)a, xa, out normal, out separation, out point);
            }
            else
            {
                Vec2[] va = World(xa, (PolygonShape)a), vb = World(xb, (PolygonShape)b);
                Vec2 na, nb, pa, pb;
                float sa = MaxSeparation(va, vb, out na, out pa), sb = MaxSeparation(vb, va, out nb, out pb);
                if (sa >= sb) { separation = sa; normal = na; point = pa; }
                else { separation = sb; normal = -1f * nb; point = pb; }
            }
            return separation <= 0f;
        }

        // Normal points from the polygon to the circle.
        private static bool CirclePolygon(CircleShape circle, XForm xc, PolygonShape poly, XForm xp, out Vec2 normal, out float separation, out Vec2 point)
        {
            Vec2 c = Common.Math.Mul(xc, circle.GetLocalPosition());
            Vec2[] v = World(xp, poly);
            float Best = float.MinValue;
            normal = new Vec2(0, 1);
            for (int i = 0; i < v.Length; ++i)
            {
                Vec2 n = EdgeNormal(v, i);
                float s = Vec2.Dot(n, c - v[i]);
                if (s > Best) { Best = s; normal = n; }
            }
            if (Best <= 0f)
            {
                // Centre inside: push out through the nearest face.
                separation = Best - circle.GetRadius();
                point = c - Best * normal;
                return true;
            }
            float BestDist = float.MaxValue;
            point = c;
            for (int i = 0; i < v.Length; ++i)
            {
                Vec2 p = v[i], e = v[(i + 1) % v.Length] - p;
                float t = System.Math.Clamp(Vec2.Dot(c - p, e) / Vec2.Dot(e, e), 0f, 1f);
                Vec2 q = p + t * e;
                float Dist = (c - q).Length();
                if (Dist < BestDist) { BestDist = Dist; point = q; }
            }
            normal = (1f / BestDist) * (c - point);
            separation = BestDist - circle.GetRadius();
            return separation <= 0f;
        }

        // Vertices of vb this close to the deepest one share the contact point.
        private const float Slop = 0.01f;

        // Largest separation of vb along the outward edge normals of va, with that normal and, as the point, the
        // middle of the vertices of vb that lie as deep as the deepest one.
        private static float MaxSeparation(Vec2[] va, Vec2[] vb, out Vec2 normal, out Vec2 point)
        {
            float Best = float.MinValue;
            normal = new Vec2(0, 1);
            Vec2 Face = va[0];
            for (int i = 0; i < va.Length; ++i)
            {
                Vec2 n = EdgeNormal(va, i);
                float Min = float.MaxValue;
                foreach (Vec2 p in vb) Min = System.Math.Min(Min, Vec2.Dot(n, p - va[i]));
                if (Min > Best) { Best = Min; normal = n; Face = va[i]; }
            }
            // This stub reports one contact point, the mean of the deepest vertices, whereas
            // Box2D's polygon collision clips edges into a manifold of up to two points.
            Vec2 Sum = Vec2.Zero;
            int Count = 0;
            foreach (Vec2 p in vb)
            {
                if (Vec2.Dot(normal, p - Face) > Best + Slop) continue;
                Sum += p;
                ++Count;
            }
            point = (1f / Count) * Sum;
            return Best;
        }

        private static Vec2 EdgeNormal(Vec2[] v, int i)
        {
            Vec2 e = v[(i + 1) % v.Length] - v[i];
            return (1f / e.Length()) * new Vec2(e.Y, -e.X);
        }

        private static Vec2[] World(XForm xf, PolygonShape poly)
        {
            Vec2[] Local = poly.GetCoreVertices(), Result = new Vec2[Local.Length];
            for (int i = 0; i < Local.Length; ++i) Result[i] = Common.Math.Mul(xf, Local[i]);
            return Result;
        }
    }
}
