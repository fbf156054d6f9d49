// Stand-in for the Farseer physics library's distance and time-of-impact queries: exact closest distance between convex proxies and conservative advancement along the sweeps; there is no dynamics solver.
using System;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Transforms;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    /// <summary>The convex core of one shape child (a point, a segment or a polygon) and its skin radius.</summary>
    public class DistanceProxy
    {
        public readonly Vertices Vertices = new Vertices(Settings.MaxPolygonVertices);
        public float Radius;

        public void Set(Shape shape, int index)
        {
            Vertices.Clear();
            switch (shape.ShapeType)
            {
                case ShapeType.Circle:
                    Vertices.Add(((CircleShape) shape).Position);
                    break;
                case ShapeType.Polygon:
                    Vertices.AddRange(((PolygonShape) shape).Vertices);
                    break;
                case ShapeType.Chain:
                    var chain = (ChainShape) shape;
                    Vertices.Add(chain.Vertices[index]);
                    Vertices.Add(chain.Vertices[index + 1]);
                    break;
                default:
                    // An edge shape throws here in this stub, unlike Farseer, whose proxy takes
                    // the edge's two vertices and its radius.
                    throw new NotSupportedException(shape.ShapeType.ToString());
            }
            Radius = shape.Radius;
        }
    }

    public static class Distance
    {
        [ThreadStatic] private static Vector2[] bufferA, bufferB;

        /// <summary>
        /// Distance between the cores of the two proxies placed by their transforms (radii not
        /// included), with the closest points. Overlapping cores give 0.
        /// </summary>
        public static float ComputeDistance(DistanceProxy proxyA, ref Transform xfA, DistanceProxy proxyB, ref Transform xfB, out Vector2 pointA, out Vector2 pointB)
        {
            // This stub takes the proxies and transforms directly, never subtracts the radii and
            // keeps no simplex cache, unlike Farseer's ComputeDistance, which reads a
            // DistanceInput with a UseRadii flag and fills a DistanceOutput and a SimplexCache.
            int nA = place(proxyA, ref xfA, ref bufferA);
            int nB = place(proxyB, ref xfB, ref bufferB);
            Vector2[] a = bufferA, b = bufferB;

            if (overlap(a, nA, b, nB, out pointA))
            {
                pointB = pointA;
                return 0f;
            }

            float best = float.MaxValue;
            pointA = a[0];
            pointB = b[0];
            for (int i = 0; i < nA; i++)
            {
                Vector2 q = closestOnBoundary(b, nB, a[i]);
                float d = Vector2.DistanceSquared(a[i], q);
                if (d < best) { best = d; pointA = a[i]; pointB = q; }
            }
            for (int i = 0; i < nB; i++)
            {
                Vector2 q = closestOnBoundary(a, nA, b[i]);
                float d = Vector2.DistanceSquared(b[i], q);
                if (d < best) { best = d; pointA = q; pointB = b[i]; }
            }
            return MathF.Sqrt(best);
        }

        private static int place(DistanceProxy _proxy, ref Transform _xf, ref Vector2[] _buffer)
        {
            int n = _proxy.Vertices.Count;
            if (_buffer == null || _buffer.Length < n) _buffer = new Vector2[Math.Max(n, Settings.MaxPolygonVertices)];
            for (int i = 0; i < n; i++) _buffer[i] = MathUtils.Mul(ref _xf, _proxy.Vertices[i]);
            return n;
        }

        private static int edgeCount(int _n) => _n < 2 ? 0 : (_n == 2 ? 1 : _n);

        private static Vector2 closestOnBoundary(Vector2[] _v, int _n, Vector2 _p)
        {
            if (_n == 1) return _v[0];
            Vector2 best = _v[0];
            float bestDist = float.MaxValue;
            for (int i = 0, count = edgeCount(_n); i < count; i++)
            {
                Vector2 q = closestOnSegment(_v[i], _v[(i + 1) % _n], _p);
                float d = Vector2.DistanceSquared(q, _p);
                if (d < bestDist) { bestDist = d; best = q; }
            }
            return best;
        }

        private static Vector2 closestOnSegment(Vector2 _a, Vector2 _b, Vector2 _p)
        {
            Vector2 e = _b - _a;
            float ee = Vector2.Dot(e, e);
            if (ee <= 0f) return _a;
            float t = Math.Clamp(Vector2.Dot(_p - _a, e) / ee, 0f, 1f);
            return _a + e * t;
        }

        private static bool overlap(Vector2[] _a, int _nA, Vector2[] _b, int _nB, out Vector2 _point)
        {
            if (_nA >= 3 && contains(_a, _nA, _b[0])) { _point = _b[0]; return true; }
            if (_nB >= 3 && contains(_b, _nB, _a[0])) { _point = _a[0]; return true; }
            for (int i = 0, ca = edgeCount(_nA); i < ca; i++)
            {
                Vector2 a1 = _a[i], a2 = _a[(i + 1) % _nA];
                for (int j = 0, cb = edgeCount(_nB); j < cb; j++)
                {
                    Vector2 b1 = _b[j], b2 = _b[(j + 1) % _nB];
                    float d1 = MathUtils.Cross(b2 - b1, a1 - b1);
                    float d2 = MathUtils.Cross(b2 - b1, a2 - b1);
                    float d3 = MathUtils.Cross(a2 - a1, b1 - a1);
                    float d4 = MathUtils.Cross(a2 - a1, b2 - a1);
                    if (d1 * d2 < 0f && d3 * d4 < 0f)
                    {
                        _point = a1 + (a2 - a1) * (d1 / (d1 - d2));
                        return true;
                    }
                }
            }
            _point = Vector2.Zero;
            return false;
        }

        private static bool contains(Vector2[] _v, int _n, Vector2 _p)
        {
            bool hasPositive = false, hasNegative = false;
            for (int i = 0; i < _n; i++)
            {
                float c = MathUtils.Cross(_v[(i + 1) % _n] - _v[i], _p - _v[i]);
                if (c > 0f) hasPositive = true;
                else if (c < 0f) hasNegative = true;
                if (hasPositive && hasNegative) return false;
            }
            return true;
        }
    }

    public enum TOIOutputState
    {
        Unknown,
        Failed,
        Overlapped,
        Touching,
        Seperated,
    }

    public class TOIInput
    {
        public DistanceProxy ProxyA = new DistanceProxy();
        public DistanceProxy ProxyB = new DistanceProxy();
        public Sweep SweepA;
        public Sweep SweepB;
        /// <summary>The sweeps are followed over [0, TMax].</summary>
        public float TMax;
    }

    public struct TOIOutput
    {
        public TOIOutputState State;
        public float T;
    }

    public static class TimeOfImpact
    {
        private const int maxIterations = 50;

        /// <summary>
        /// Advances t while the skins stay apart: Touching when the core distance comes within
        /// the radii (less 3 linear slops) at T, Overlapped (T = 0) when the cores overlap,
        /// Seperated (T = TMax) when the target is not reached.
        /// </summary>
        public static void CalculateTimeOfImpact(out TOIOutput output, TOIInput input)
        {
            output = new TOIOutput { State = TOIOutputState.Unknown, T = input.TMax };

            DistanceProxy proxyA = input.ProxyA, proxyB = input.ProxyB;
            Sweep sweepA = input.SweepA, sweepB = input.SweepB;
            float totalRadius = proxyA.Radius + proxyB.Radius;
            float target = MathF.Max(Settings.LinearSlop, totalRadius - 3f * Settings.LinearSlop);
            float tolerance = 0.25f * Settings.LinearSlop;

            Vector2 moveA = sweepA.C - sweepA.C0, moveB = sweepB.C - sweepB.C0;
            float turnBound = MathF.Abs(sweepA.A - sweepA.A0) * extent(proxyA, sweepA.LocalCenter) +
                              MathF.Abs(sweepB.A - sweepB.A0) * extent(proxyB, sweepB.LocalCenter);

            float t = 0f;
            for (int iter = 0; iter < maxIterations; iter++)
            {
                sweepA.GetTransform(out Transform xfA, t);
                sweepB.GetTransform(out Transform xfB, t);
                float distance = Distance.ComputeDistance(proxyA, ref xfA, proxyB, ref xfB, out Vector2 pA, out Vector2 pB);

                if (distance <= 0f)
                {
                    output.State = TOIOutputState.Overlapped;
                    output.T = 0f;
                    return;
                }

                if (distance < target + tolerance)
                {
                    output.State = TOIOutputState.Touching;
                    output.T = t;
                    return;
                }

                // The distance is convex in t for a translation, so the tangent step never passes
                // the first touch; turning is bounded by the proxies' extents.
                Vector2 normal = (pB - pA) / distance;
                float approach = Vector2.Dot(moveA - moveB, normal) + turnBound;
                if (approach <= float.Epsilon)
                {
                    output.State = TOIOutputState.Seperated;
                    output.T = input.TMax;
                    return;
                }

                t += (distance - target) / approach;
                if (t >= input.TMax)
                {
                    output.State = TOIOutputState.Seperated;
                    output.T = input.TMax;
                    return;
                }
            }

            output.State = TOIOutputState.Failed;
            output.T = t;
        }

        private static float extent(DistanceProxy _proxy, Vector2 _center)
        {
            float max = 0f;
            foreach (var v in _proxy.Vertices) max = MathF.Max(max, (v - _center).Length());
            return max;
        }
    }
}
