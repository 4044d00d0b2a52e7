// Stand-in for the Box2DX 2D physics library, written from the game's calls: Vec2, XForm, Math.
namespace Box2DX.Common
{
    /// <summary>
    /// Vector arithmetic and a position-plus-angle transform; Math.Mul turns a body-space point
    /// into world space by rotating it and then moving it.
    /// </summary>
    public struct Vec2
    {
        public float X;
        public float Y;

        public static readonly Vec2 Zero = new Vec2(0f, 0f);

        public Vec2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Length()
        {
            return (float)System.Math.Sqrt(X * X + Y * Y);
        }

        public static float Dot(Vec2 a, Vec2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        public static Vec2 operator +(Vec2 a, Vec2 b) { return new Vec2(a.X + b.X, a.Y + b.Y); }
        public static Vec2 operator -(Vec2 a, Vec2 b) { return new Vec2(a.X - b.X, a.Y - b.Y); }
        public static Vec2 operator *(float s, Vec2 a) { return new Vec2(s * a.X, s * a.Y); }
        public static bool operator ==(Vec2 a, Vec2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vec2 a, Vec2 b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vec2 && this == (Vec2)obj; }
        public override int GetHashCode() { return X.GetHashCode() * 31 + Y.GetHashCode(); }
        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }

    // A position plus a rotation angle in radians.
    public struct XForm
    {
        /// <summary>
        /// Box2DX's XForm keeps a public Position and a Mat22 rotation R, whereas this stub keeps
        /// an internal Position and Angle.
        /// </summary>
        internal Vec2 Position;
        internal float Angle;

        internal XForm(Vec2 position, float angle)
        {
            Position = position;
            Angle = angle;
        }
    }

    public static class Math
    {
        // Rotates v by the transform's angle, then moves it by its position.
        public static Vec2 Mul(XForm T, Vec2 v)
        {
            float c = (float)System.Math.Cos(T.Angle), s = (float)System.Math.Sin(T.Angle);
            return new Vec2(T.Position.X + c * v.X - s * v.Y, T.Position.Y + s * v.X + c * v.Y);
        }
    }
}
