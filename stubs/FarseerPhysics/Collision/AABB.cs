// Stand-in for the Farseer physics library's collision boxes and ray-cast records; there is no dynamics solver.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    public struct AABB
    {
        public Vector2 LowerBound;
        public Vector2 UpperBound;

        public AABB(Vector2 min, Vector2 max)
        {
            LowerBound = min;
            UpperBound = max;
        }

        public void Combine(ref AABB aabb)
        {
            LowerBound = Vector2.Min(LowerBound, aabb.LowerBound);
            UpperBound = Vector2.Max(UpperBound, aabb.UpperBound);
        }

        public static bool TestOverlap(ref AABB a, ref AABB b)
        {
            return b.LowerBound.X <= a.UpperBound.X && a.LowerBound.X <= b.UpperBound.X &&
                   b.LowerBound.Y <= a.UpperBound.Y && a.LowerBound.Y <= b.UpperBound.Y;
        }
    }

    /// <summary>The ray runs from Point1 to Point1 + MaxFraction * (Point2 - Point1).</summary>
    public struct RayCastInput
    {
        public Vector2 Point1, Point2;
        public float MaxFraction;
    }

    public struct RayCastOutput
    {
        public Vector2 Normal;
        public float Fraction;
    }
}
