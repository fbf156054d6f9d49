// Stand-in for the Farseer physics library's XNA math (Vector2): plain 2D vector arithmetic; there is no dynamics solver.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero => new Vector2(0f, 0f);

        public float Length() => MathF.Sqrt(X * X + Y * Y);
        public float LengthSquared() => X * X + Y * Y;

        public void Normalize()
        {
            float length = Length();
            // A vector shorter than float.Epsilon stays unchanged in this stub, whereas XNA's
            // Normalize divides by the zero length and leaves NaN components.
            if (length < float.Epsilon) return;
            X /= length;
            Y /= length;
        }

        /// <summary>Unit vector, or zero when the length is below 1e-5 (as Unity's normalized).</summary>
        public Vector2 normalized => Vector2Extensions.normalized(this, out _);
        public float magnitude => Length();

        public static float Dot(Vector2 a, Vector2 b) => a.X * b.X + a.Y * b.Y;
        public static float DistanceSquared(Vector2 a, Vector2 b) => (a - b).LengthSquared();
        public static Vector2 Min(Vector2 a, Vector2 b) => new Vector2(MathF.Min(a.X, b.X), MathF.Min(a.Y, b.Y));
        public static Vector2 Max(Vector2 a, Vector2 b) => new Vector2(MathF.Max(a.X, b.X), MathF.Max(a.Y, b.Y));

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
        public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.X * f, a.Y * f);
        public static Vector2 operator /(Vector2 a, float f) => new Vector2(a.X / f, a.Y / f);
        public static Vector2 operator +(Vector2 a, UnityEngine.Vector2 b) => new Vector2(a.X + b.x, a.Y + b.y);
        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;

        // The game converts freely between the engine's vectors and the physics library's.
        public static implicit operator Vector2(UnityEngine.Vector2 v) => new Vector2(v.x, v.y);
        public static implicit operator UnityEngine.Vector2(Vector2 v) => new UnityEngine.Vector2(v.X, v.Y);
        public static implicit operator Vector2(UnityEngine.Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator UnityEngine.Vector3(Vector2 v) => new UnityEngine.Vector3(v.X, v.Y, 0f);
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public bool Equals(Vector2 other) => this == other;
        public override bool Equals(object obj) => obj is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => "{X:" + X + " Y:" + Y + "}";
    }

    public static class Vector2Extensions
    {
        /// <summary>Returns the unit vector and gives the length it had; a length below 1e-5 gives zero.</summary>
        public static Vector2 normalized(Vector2 _v, out float _length)
        {
            _length = _v.Length();
            return _length > 1e-5f ? _v / _length : Vector2.Zero;
        }
    }
}
