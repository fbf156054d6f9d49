// Stand-in for the Farseer physics library's shapes: boxes and ray casts computed on the shape; no mass data, and there is no dynamics solver.
using System;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Transforms;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    public enum ShapeType
    {
        Unknown = -1,
        Circle = 0,
        Edge = 1,
        Polygon = 2,
        Chain = 3,
        TypeCount = 4,
    }

    public abstract class Shape
    {
        /// <summary>Skin radius around the shape's core (the whole radius for a circle).</summary>
        public float _radius;

        public ShapeType ShapeType { get; set; }

        public float Radius
        {
            get { return _radius; }
            // Setting the radius only stores it in this stub, while Farseer's setter also
            // recomputes the shape's mass properties.
            set { _radius = value; }
        }

        public abstract int ChildCount { get; }

        public abstract void ComputeAABB(out AABB aabb, ref Transform transform, int childIndex);

        public abstract bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform transform, int childIndex);

        /// <summary>Two-sided ray cast against the segment v1-v2 given in the shape's local frame.</summary>
        internal static bool rayCastSegment(out RayCastOutput output, ref RayCastInput input, ref Transform transform, Vector2 v1, Vector2 v2)
        {
            output = new RayCastOutput();
            Vector2 p1 = MathUtils.MulT(ref transform, input.Point1);
            Vector2 p2 = MathUtils.MulT(ref transform, input.Point2);
            Vector2 d = p2 - p1;
            Vector2 e = v2 - v1;
            Vector2 normal = new Vector2(e.Y, -e.X);
            normal.Normalize();

            float numerator = Vector2.Dot(normal, v1 - p1);
            float denominator = Vector2.Dot(normal, d);
            if (denominator == 0f) return false;

            float t = numerator / denominator;
            if (t < 0f || input.MaxFraction < t) return false;

            Vector2 q = p1 + d * t;
            float rr = Vector2.Dot(e, e);
            if (rr == 0f) return false;
            float s = Vector2.Dot(q - v1, e) / rr;
            if (s < 0f || 1f < s) return false;

            output.Fraction = t;
            output.Normal = MathUtils.Mul(transform.q, numerator > 0f ? -normal : normal);
            return true;
        }

        internal static void segmentAABB(out AABB aabb, ref Transform transform, Vector2 v1, Vector2 v2, float radius)
        {
            Vector2 a = MathUtils.Mul(ref transform, v1);
            Vector2 b = MathUtils.Mul(ref transform, v2);
            Vector2 r = new Vector2(radius, radius);
            aabb = new AABB(Vector2.Min(a, b) - r, Vector2.Max(a, b) + r);
        }
    }

    public class CircleShape : Shape
    {
        public Vector2 Position;

        public CircleShape()
        {
            ShapeType = ShapeType.Circle;
        }

        public CircleShape(float radius, float density) : this()
        {
            // The density is ignored in this stub, while Farseer stores it and computes the
            // circle's mass data from it.
            _radius = radius;
        }

        public override int ChildCount => 1;

        public override void ComputeAABB(out AABB aabb, ref Transform transform, int childIndex)
        {
            Vector2 p = MathUtils.Mul(ref transform, Position);
            Vector2 r = new Vector2(_radius, _radius);
            aabb = new AABB(p - r, p + r);
        }

        public override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform transform, int childIndex)
        {
            output = new RayCastOutput();
            Vector2 position = MathUtils.Mul(ref transform, Position);
            Vector2 s = input.Point1 - position;
            float b = Vector2.Dot(s, s) - _radius * _radius;

            Vector2 r = input.Point2 - input.Point1;
            float c = Vector2.Dot(s, r);
            float rr = Vector2.Dot(r, r);
            float sigma = c * c - rr * b;
            if (sigma < 0f || rr < float.Epsilon) return false;

            float a = -(c + MathF.Sqrt(sigma));
            if (0f <= a && a <= input.MaxFraction * rr)
            {
                a /= rr;
                output.Fraction = a;
                output.Normal = s + r * a;
                output.Normal.Normalize();
                return true;
            }
            return false;
        }
    }

    /// <summary>A convex polygon; the vertices are copied, put in counter-clockwise order, and get their edge normals.</summary>
    public class PolygonShape : Shape
    {
        private Vertices vertices = new Vertices();
        public Vertices Normals { get; private set; } = new Vertices();

        public PolygonShape()
        {
            ShapeType = ShapeType.Polygon;
            _radius = Settings.PolygonRadius;
        }

        public PolygonShape(Vertices vertices, float density) : this()
        {
            // The density is ignored here as well, while Farseer keeps it and computes the
            // polygon's mass, centroid and inertia from the vertices.
            Vertices = vertices;
        }

        public Vertices Vertices
        {
            get { return vertices; }
            set
            {
                vertices = new Vertices(value);
                if (vertices.signedArea2() < 0f) vertices.Reverse();
                Normals = new Vertices(vertices.Count);
                for (int i = 0; i < vertices.Count; i++)
                {
                    Vector2 edge = vertices[(i + 1) % vertices.Count] - vertices[i];
                    Vector2 normal = new Vector2(edge.Y, -edge.X);
                    normal.Normalize();
                    Normals.Add(normal);
                }
            }
        }

        public override int ChildCount => 1;

        public override void ComputeAABB(out AABB aabb, ref Transform transform, int childIndex)
        {
            Vector2 lower = MathUtils.Mul(ref transform, vertices[0]);
            Vector2 upper = lower;
            for (int i = 1; i < vertices.Count; i++)
            {
                Vector2 v = MathUtils.Mul(ref transform, vertices[i]);
                lower = Vector2.Min(lower, v);
                upper = Vector2.Max(upper, v);
            }
            Vector2 r = new Vector2(_radius, _radius);
            aabb = new AABB(lower - r, upper + r);
        }

        public override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform transform, int childIndex)
        {
            output = new RayCastOutput();
            Vector2 p1 = MathUtils.MulT(ref transform, input.Point1);
            Vector2 p2 = MathUtils.MulT(ref transform, input.Point2);
            Vector2 d = p2 - p1;

            float lower = 0f, upper = input.MaxFraction;
            int index = -1;
            for (int i = 0; i < vertices.Count; i++)
            {
                float numerator = Vector2.Dot(Normals[i], vertices[i] - p1);
                float denominator = Vector2.Dot(Normals[i], d);
                if (denominator == 0f)
                {
                    if (numerator < 0f) return false;
                }
                else if (denominator < 0f && numerator < lower * denominator)
                {
                    lower = numerator / denominator;
                    index = i;
                }
                else if (denominator > 0f && numerator < upper * denominator)
                {
                    upper = numerator / denominator;
                }

                if (upper < lower) return false;
            }

            if (index < 0) return false;
            output.Fraction = lower;
            output.Normal = MathUtils.Mul(transform.q, Normals[index]);
            return true;
        }
    }

    /// <summary>An open or looped polyline; child i is the edge from vertex i to vertex i + 1. The list is kept by reference.</summary>
    public class ChainShape : Shape
    {
        public Vertices Vertices;
        public Vector2 PrevVertex;
        public Vector2 NextVertex;

        public ChainShape()
        {
            ShapeType = ShapeType.Chain;
            _radius = Settings.PolygonRadius;
        }

        public override int ChildCount => Vertices == null ? 0 : Math.Max(0, Vertices.Count - 1);

        public override void ComputeAABB(out AABB aabb, ref Transform transform, int childIndex)
        {
            segmentAABB(out aabb, ref transform, Vertices[childIndex], Vertices[childIndex + 1], _radius);
        }

        public override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform transform, int childIndex)
        {
            return rayCastSegment(out output, ref input, ref transform, Vertices[childIndex], Vertices[childIndex + 1]);
        }
    }
}
