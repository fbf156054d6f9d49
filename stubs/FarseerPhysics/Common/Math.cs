// Stand-in for the Farseer physics library's common math (Rot, Transform, Sweep, MathUtils; kept out of FarseerPhysics.Common so Transform does not clash with UnityEngine.Transform where both are imported) and FixedArray2; there is no dynamics solver.
using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common.Transforms
{
    public struct Rot
    {
        public float s;
        public float c;

        public void Set(float angle)
        {
            s = MathF.Sin(angle);
            c = MathF.Cos(angle);
        }

        public void SetIdentity()
        {
            s = 0f;
            c = 1f;
        }
    }

    public struct Transform
    {
        public Vector2 p;
        public Rot q;
    }

    /// <summary>Motion of a body over a step: centre and angle at t=0 (C0, A0) and t=1 (C, A).</summary>
    public struct Sweep
    {
        public Vector2 LocalCenter;
        public Vector2 C0, C;
        public float A0, A;

        public void GetTransform(out Transform xf, float beta)
        {
            xf = new Transform();
            xf.p = C0 * (1f - beta) + C * beta;
            xf.q.Set(A0 * (1f - beta) + A * beta);
            xf.p -= MathUtils.Mul(xf.q, LocalCenter);
        }
    }

    public static class MathUtils
    {
        public static float Cross(Vector2 a, Vector2 b) => a.X * b.Y - a.Y * b.X;

        public static Vector2 Mul(Rot q, Vector2 v) => new Vector2(q.c * v.X - q.s * v.Y, q.s * v.X + q.c * v.Y);
        public static Vector2 MulT(Rot q, Vector2 v) => new Vector2(q.c * v.X + q.s * v.Y, -q.s * v.X + q.c * v.Y);
        public static Vector2 Mul(ref Transform xf, Vector2 v) => Mul(xf.q, v) + xf.p;
        public static Vector2 MulT(ref Transform xf, Vector2 v) => MulT(xf.q, v - xf.p);
    }
}

namespace FarseerPhysics.Common
{
    public struct FixedArray2<T>
    {
        public T Item1, Item2;

        public T this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return Item1;
                    case 1: return Item2;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: Item1 = value; break;
                    case 1: Item2 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }
    }
}
