/*
 * Provides static geometry and scalar helpers: line and segment intersection, nearest-point
 * searches over points and polylines, spiral length and angle conversions, angle wrapping,
 * interpolation, rounding and plane raycasts. Overloads that take delegates, lists or a Bezier43
 * first copy positions into one of two static scratch arrays, then call the array-range overload,
 * so each search runs in a single loop. distancePointBezier builds on closestPointToPolyLine,
 * which calls distancePointEdge and projectPointOnEdge for each segment. The angle helpers all go
 * through wrapAngle and its IEEERemainder. The scratch arrays only grow, and each call overwrites
 * them.
 */
namespace Swing
{
    using UnityEngine;
    using System;

    public static class Math2d
    {
        /// <summary>
        /// Result of a nearest-vertex search; for an empty range index stays -1 and both distances
        /// stay positive infinity.
        /// </summary>
        public struct ClosestPointResult
        {
            public float sqrDistance;
            public float distance;
            public int index;
        }
        /// <summary>
        /// Result of projecting a point onto one edge; edgeT is the fraction along the edge,
        /// clamped to [0, 1].
        /// </summary>
        public struct DistancePointEdgeResult
        {
            public float distance;
            public float edgeT;
            public Vector3 point;
        }
        /// <summary>
        /// Result of a polyline search: index is the start vertex of the nearest segment and edgeT
        /// is local to that segment, not to the whole polyline.
        /// </summary>
        public struct ClosestPointToPolyLineResult
        {
            public float distance;
            public int index;
            public float edgeT;
            public Vector3 point;
        }

        public const double d_pi = Math.PI;
        public const double d_twoPi = Math.PI * 2.0;
        public const float pi = (float)d_pi;
        public const float twoPi = (float)d_twoPi;
        public const float oneOverPi = 1.0f / pi;
        public const float oneOverTwoPi = 1.0f / twoPi;
        public const float piBy2 = pi * 0.5f;
        public const float piBy3 = pi / 3.0f;
        public const float piBy4 = pi * 0.25f;
        public const float piBy6 = pi / 6.0f;

        public const float pi2By3 = twoPi / 3.0f;
        public const float pi3By4 = 3.0f * piBy4;
        public const float pi5By4 = 5.0f * piBy4;
        public const float pi7By4 = 7.0f * piBy4;

        /// <summary>
        /// Square root of two, in double and float forms.
        /// </summary>
        public const double d_sqrt2 = 1.41421356237309504880;
        public const float sqrt2 = 1.41421356237309504880f;

        public static bool lineLineIntersection(Vector2 l1p1, Vector2 l1p2, Vector2 l2p1, Vector2 l2p2, out Vector2 intersectionPoint)
        {
            var d = (l2p2.y - l2p1.y) * (l1p2.x - l1p1.x) - (l2p2.x - l2p1.x) * (l1p2.y - l1p1.y);
            if (d == 0.0f) {
                intersectionPoint = default(Vector2);
                return false;            
            }
            var x = (l2p2.x - l2p1.x) * (l1p1.y - l2p1.y) - (l2p2.y - l2p1.y) * (l1p1.x - l2p1.x);
            var t = x / d;
            intersectionPoint.x = l1p1.x + t * (l1p2.x - l1p1.x);
            intersectionPoint.y = l1p1.y + t * (l1p2.y - l1p1.y);
            return true;
        }

        /// <summary>
        /// Throwing variant for callers that know the lines cannot be parallel.
        /// </summary>
        public static Vector2 lineLineIntersection(Vector2 l1p1, Vector2 l1p2, Vector2 l2p1, Vector2 l2p2)
        {
            Vector2 result;
            if(lineLineIntersection(l1p1, l1p2, l2p1, l2p2, out result))
            {
                return result;
            }
            else
            {
                throw new System.Exception("lines are parallel");
            }
        }

        /// <summary>
        /// Same setup as lineLineIntersection, but it also computes tb, the parameter along segment
        /// 2, and accepts the hit only when both parameters lie in [0, 1]. The bounds are
        /// inclusive, so segments that only touch at an endpoint count as intersecting.
        /// </summary>
        public static bool segmentSegmentIntersection(Vector2 l1p1, Vector2 l1p2, Vector2 l2p1, Vector2 l2p2, out Vector2 intersectionPoint)
        {
            var d = (l2p2.y - l2p1.y) * (l1p2.x - l1p1.x) - (l2p2.x - l2p1.x) * (l1p2.y - l1p1.y);
            if (d == 0.0f) {
                intersectionPoint = default(Vector2);
                return false;            
            }
            
            var xa = (l2p2.x - l2p1.x) * (l1p1.y - l2p1.y) - (l2p2.y - l2p1.y) * (l1p1.x - l2p1.x);
            var xb = (l1p2.x - l1p1.x) * (l1p1.y - l2p1.y) - (l1p2.y - l1p1.y) * (l1p1.x - l2p1.x);

            var ta = xa / d;
            var tb = xb / d;

            if (ta >= 0 && ta <= 1f && tb >= 0 && tb <= 1f) {
                intersectionPoint.x = l1p1.x + ta * (l1p2.x - l1p1.x);
                intersectionPoint.y = l1p1.y + ta * (l1p2.y - l1p1.y);
                return true;
            }

            intersectionPoint = default(Vector2);
            return false;
        }
        public static Vector2 segmentSegmentIntersection(Vector2 l1p1, Vector2 l1p2, Vector2 l2p1, Vector2 l2p2)
        {
            Vector2 result;
            if(segmentSegmentIntersection(l1p1, l1p2, l2p1, l2p2, out result))
            {
                return result;
            }
            else
            {
                throw new System.Exception("no intersection found");
            }
        }


        /// <summary>
        /// Linear scan over _points[_startIndex .. _startIndex + _length) comparing squared
        /// distances, taking one square root at the end. A strict less-than keeps the first of
        /// equally close points. With _length zero, the result has index -1 and infinite distance.
        /// </summary>
        public static ClosestPointResult closestPoint(Vector3 _point, Vector3[] _points, int _startIndex, int _length)
        {
            ClosestPointResult result;
            result.sqrDistance = float.PositiveInfinity;
            result.index = -1;
            var end = _startIndex + _length;

            for (int i = _startIndex; i < end; ++i)
            {
                var dist = (_point - _points[i]).sqrMagnitude;
                if (dist < result.sqrDistance)
                {
                    result.index = i;
                    result.sqrDistance = dist;
                }
            }
            result.distance = Mathf.Sqrt(result.sqrDistance);
            return result;
        }

        public static ClosestPointResult closestPoint(Vector3 _point, Vector3[] _points)
        {
            return closestPoint(_point, _points, 0, _points.Length);
        }
        /// <summary>
        /// Copies _pointCount positions from the delegate into the shared tmpPoints buffer, growing
        /// it to the larger of double its size or the count (8 and 9 give 16; 8 and 40 give 40).
        /// Only the first _pointCount entries are searched, so stale data past them does not
        /// matter.
        /// </summary>
        public static ClosestPointResult closestPoint(Vector3 _point, Func<int, Vector3> _points, int _pointCount)
        {
            if (tmpPoints.Length < _pointCount)
            {
                tmpPoints = new Vector3[max(tmpPoints.Length * 2, _pointCount)];
            }
            for (int i = 0; i < _pointCount; ++i)
            {
                tmpPoints[i] = _points(i);
            }
            return closestPoint(_point, tmpPoints, 0, _pointCount);
        }
        /// <summary>
        /// Same buffer reuse as the delegate overload, with _selector mapping each list item to a
        /// position; returned indices refer to positions in _points.
        /// </summary>
        public static ClosestPointResult closestPoint<T>(Vector3 _point, System.Collections.Generic.IList<T> _points, Func<T, Vector3> _selector)
        {
            var pointCount = _points.Count;
            if (tmpPoints.Length < pointCount)
            {
                tmpPoints = new Vector3[max(tmpPoints.Length * 2, pointCount)];
            }
            for (int i = 0; i < pointCount; ++i)
            {
                tmpPoints[i] = _selector(_points[i]);
            }
            return closestPoint(_point, tmpPoints, 0, pointCount);
        }

        /// <summary>
        /// Approximates the curve by 9 samples at t = 0, 0.125, ..., 1 (8 segments), finds the
        /// nearest segment, then maps its local edgeT back to a curve parameter. Example: segment
        /// index 3 with edgeT 0.5 gives t = (3 + 0.5) * 0.125 = 0.4375. The point and distance are
        /// then taken from getPos at that t, so they lie on the curve rather than on the polyline.
        /// </summary>
        public static DistancePointEdgeResult distancePointBezier(Vector3 _point, Bezier43 _bezier)
        {
            var closest = closestPointToPolyLine(_point, _bezier, 0.125f, 9);

            DistancePointEdgeResult result;
            result.edgeT = (closest.index + closest.edgeT) * 0.125f;
            result.point = _bezier.getPos(result.edgeT);
            result.distance = Vector3.Magnitude(result.point - _point);
            return result;
        }

        /// <summary>
        /// Tests each of the _length - 1 segments in the range and keeps the nearest; fewer than
        /// two points leave index -1, edgeT -1 and distance infinite. Ties keep the earlier
        /// segment.
        /// </summary>
        public static ClosestPointToPolyLineResult closestPointToPolyLine(Vector3 _point, Vector3[] _polyline, int _startIndex, int _length)
        {
            ClosestPointToPolyLineResult result;
            result.distance = float.PositiveInfinity;
            result.index = -1;
            result.edgeT = -1;
            result.point = default(Vector3);
            var length = _length - 1;
            var end = _startIndex + length;
            for (int i = _startIndex; i < end; ++i)
            {
                var dist = distancePointEdge(_point, _polyline[i], _polyline[i + 1]);
                if (dist.distance < result.distance)
                {
                    result.index = i;
                    result.distance = dist.distance;
                    result.edgeT = dist.edgeT;
                    result.point = dist.point;
                }
            }

            return result;
        }
        public static ClosestPointToPolyLineResult closestPointToPolyLine(Vector3 _point, Vector3[] _polyline)
        {
            return closestPointToPolyLine(_point, _polyline, 0, _polyline.Length);
        }
        /// <summary>
        /// Samples _polylineLength points at multiples of _polylineStep into tmpPolyLine, growing
        /// it as in closestPoint, then searches the samples as a polyline.
        /// </summary>
        public static ClosestPointToPolyLineResult closestPointToPolyLine(Vector3 _point, Bezier43 _bezier, float _polylineStep, int _polylineLength)
        {
            if (tmpPolyLine.Length < _polylineLength)
            {
                tmpPolyLine = new Vector3[max(tmpPolyLine.Length * 2, _polylineLength)];
            }
            for (int i = 0; i < _polylineLength; ++i)
            {
                tmpPolyLine[i] = _bezier.getPos(i * _polylineStep);
            }
            return closestPointToPolyLine(_point, tmpPolyLine, 0, _polylineLength);
        }
        /// <summary>
        /// Copies the list through _selector into tmpPolyLine before the array search, so segment
        /// indices match the list.
        /// </summary>
        public static ClosestPointToPolyLineResult closestPointToPolyLine<T>(Vector3 _point, System.Collections.Generic.IList<T> _polyline, Func<T, Vector3> _selector)
        {
            var polylineLength = _polyline.Count;
            if (tmpPolyLine.Length < polylineLength)
            {
                tmpPolyLine = new Vector3[max(tmpPolyLine.Length * 2, polylineLength)];
            }
            for (int i = 0; i < polylineLength; ++i)
            {
                tmpPolyLine[i] = _selector(_polyline[i]);
            }
            return closestPointToPolyLine(_point, tmpPolyLine, 0, polylineLength);
        }


        public static DistancePointEdgeResult distancePointEdge(Vector3 _point, Vector3 _lineStart, Vector3 _lineEnd)
        {
            DistancePointEdgeResult result;
            result.point = projectPointOnEdge(_point, _lineStart, _lineEnd, out result.edgeT);
            result.distance = Vector3.Magnitude(result.point - _point);
            return result;
        }
        public static float distancePointEdge(Vector3 _point, Vector3 _lineStart, Vector3 _lineEnd, out Vector3 _projectedPoint, out float _projectedT)
        {
            _projectedPoint = projectPointOnEdge(_point, _lineStart, _lineEnd, out _projectedT);
            return Vector3.Magnitude(_projectedPoint - _point);
        }

        public static Vector3 projectPointOnEdge(Vector3 _point, Vector3 _lineStart, Vector3 _lineEnd)
        {
            float edgeT;
            return projectPointOnEdge(_point, _lineStart, _lineEnd, out edgeT);
        }
        /// <summary>
        /// Projects onto the edge direction to get t as a distance from _lineStart, then clamps to
        /// the endpoints; _edgeT is t divided by the edge length. Example: edge (0,0,0)-(4,0,0) and
        /// point (1,3,0) give t = 1, _edgeT 0.25, point (1,0,0).
        /// </summary>
        public static Vector3 projectPointOnEdge(Vector3 _point, Vector3 _lineStart, Vector3 _lineEnd, out float _edgeT)
        {
            var edge = _lineEnd - _lineStart;
            var edgeMagnitude = edge.magnitude;
            // For a zero-length edge the direction becomes the zero vector, t is 0 and the start
            // point is returned with _edgeT 0, avoiding a division by zero.
            var invMagnitude = edgeMagnitude > 1e-6f ? 1.0f / edgeMagnitude : 1.0f;
            var edgeN = edge * invMagnitude;

            var t = Vector3.Dot(edgeN, _point - _lineStart);
            if (t <= 0.0f)
            {
                _edgeT = 0;
                return _lineStart;
            }
            else if (t >= edgeMagnitude)
            {
                _edgeT = 1;
                return _lineEnd;
            }
            else
            {
                _edgeT = t * invMagnitude;
                return _lineStart + edgeN * t;
            }
        }

        /// <summary>
        /// Point on a spiral whose distance from the origin grows linearly with angle:
        /// _spacingBetweenArms times the angle in radians plus _innerRadius, along the angle's
        /// direction.
        /// </summary>
        public static Vector2 getSpiralPoint(float _spacingBetweenArms, float _innerRadius, Angle angle)
        {
            var alpha = _spacingBetweenArms;

            var l = alpha * angle.rad + _innerRadius;
            return angle.toDirection() * l;
        }

        /// <summary>
        /// Closed form of the integral of the radius over the angle from 0 to _maxAngle, alpha *
        /// u.sqr() / 2 + r * u; getSpiralAngle inverts this formula.
        /// </summary>
        public static float getSpiralLength(float _spacingBetweenArms, float _innerRadius, Angle _maxAngle)
        {
            var alpha = _spacingBetweenArms;
            var r = _innerRadius;
            var u = _maxAngle.rad;

            var length = alpha * u.sqr() * 0.5f + r * u;
            return length;
        }
        /// <summary>
        /// Length between two angles as the difference of the lengths from zero; a smaller
        /// _maxAngle gives a negative result.
        /// </summary>
        public static float getSpiralLength(float _spacingBetweenArms, float _innerRadius, Angle _minAngle, Angle _maxAngle)
        {
            var l0 = getSpiralLength(_spacingBetweenArms, _innerRadius, _maxAngle);
            var l1 = getSpiralLength(_spacingBetweenArms, _innerRadius, _minAngle);
            return l0-l1;
        }
        /// <summary>
        /// Inverts getSpiralLength by solving (spacing / 2) * u.sqr() + r * u - length = 0 for its
        /// positive root. Example: spacing 2, radius 1, length 6 gives delta 25, root 5, u = (-1 +
        /// 5) / 2 = 2. A zero spacing divides by zero.
        /// </summary>
        public static Angle getSpiralAngle(float _spacingBetweenArms, float _innerRadius, float _length)
        {
            var alpha = _spacingBetweenArms * 0.5f;
            var r = _innerRadius;
            var c = -_length;

            var delta = r.sqr() - 4 * alpha * c;
            var sqrtDelta = Mathf.Sqrt(delta);
            var u = (-r + sqrtDelta) / (2 * alpha);
            return new Angle(u);
        }


        /// <summary>
        /// Atan2 gives the angle in radians in (-pi, pi], measured from +x.
        /// </summary>
        public static float getAngle(Vector2 _vector)
        {
            return (float)Math.Atan2(_vector.y, _vector.x);
        }
        /// <summary>
        /// Needs a unit vector: acos of x gives [0, pi] and the sign of y picks the half-plane; y
        /// of exactly 0 counts as negative, so (-1, 0) gives -pi. Example: (0, -1) gives -pi/2.
        /// </summary>
        public static float getAngleFast(Vector2 _normalizedDir)
        {
            return (float)Math.Acos(_normalizedDir.x) * (_normalizedDir.y > 0.0f ? +1.0f : -1.0f);
        }

        public static Vector2 getVector(float _angle)
        {
            return new Vector2(Mathf.Cos(_angle), Mathf.Sin(_angle));
        }

        public static Vector2 getVector(Angle _angle)
        {
            return new Vector2(Mathf.Cos((float)_angle.rad), Mathf.Sin((float)_angle.rad));
        }

        // [-PI, PI]
        public static float wrapAngle(float _angle)
        {
            // The remainder lies in [-pi, pi], since Math.Round picks the nearest multiple of two
            // pi; the branches below fold -pi onto pi. Example: 3 pi gives x / y = 1.5, rounded to
            // even 2, remainder -pi, returned as pi.
            _angle = (float)IEEERemainder(_angle, d_twoPi);

            if (_angle <= -pi)
            {
                _angle += twoPi;
                return _angle;
            }
            else if (_angle > pi)
            {
                _angle -= twoPi;
            }
            return _angle;
        }

        // [0, 2PI[
        public static float wrapAngle2Pi(float _angle)
        {
            // Negative remainders are shifted up by two pi so the result is non-negative.
            _angle = (float)IEEERemainder(_angle, d_twoPi);

            if (_angle < 0)
            {
                _angle += twoPi;
                return _angle;
            }
            return _angle;
        }

        // https://referencesource.microsoft.com/#mscorlib/system/double.cs,a8ef5bf6c6185191
        public static double IEEERemainder(double x, double y)
        {
            // Subtracts the nearest multiple of y; Math.Round rounds halves to even, which settles
            // ties such as x / y = 1.5. A zero divisor gives NaN.
            if (y == 0) return double.NaN;
            double n = (x - y * Math.Round(x / y));
            if (n == 0 && x > 0) return 0.0;   // Ensure +/-0 has correct sign.
            // A zero remainder for non-positive x gets negative zero, from the constant below.
            if (n == 0) return BitConverter_Int64BitsToDouble_Int64_MinValue;
            return n;
        }
        /// <summary>
        /// Bit pattern with only the sign bit set, which in IEEE 754 is negative zero.
        /// </summary>
        static readonly double BitConverter_Int64BitsToDouble_Int64_MinValue = BitConverter.Int64BitsToDouble(long.MinValue);

        /// <summary>
        /// Wraps both inputs and then their difference, so the result is the signed turn of at most
        /// pi. Example: from 170 degrees to -170 degrees the raw difference -340 degrees wraps to
        /// +20 degrees.
        /// </summary>
        public static float getShortestAngleDelta(float _from, float _to)
        {
            _to = wrapAngle(_to);
            _from = wrapAngle(_from);

            return wrapAngle(_to - _from);
        }

        /// <summary>
        /// Inverse hyperbolic sine via ln(a + sqrt(a.sqr() + 1)).
        /// </summary>
        public static float asinh(float _a)
        {
            return Mathf.Log(_a + Mathf.Sqrt(_a.sqr() + 1.0F));
        }
        public static float lerp(float _from, float _to, float _t)
        {
            return _from + (_to - _from) * _t;
        }

        public static float lerp01(float _from, float _to, float _t)
        {
            return _from + (_to - _from) * Mathf.Clamp01(_t);
        }

        /// <summary>
        /// Unclamped inverse of lerp; equal _from and _to divide by zero.
        /// </summary>
        public static float inverseLerp(float _from, float _to, float _value)
        {
            return (_value - _from) / (_to - _from);
        }
        /// <summary>
        /// Clamps to [0, 1] for ranges in either direction; with _from above _to, values at or
        /// below _to give 1 and values at or above _from give 0. Example: from 10 to 0 with value
        /// 2.5 gives 0.75. Equal bounds never reach the division and return 1 or 0.
        /// </summary>
        public static float inverseLerpClamped(float _from, float _to, float _value)
        {
            return _from < _to ?
                   _value <= _from ? 0 : _value >= _to ? 1 : (_value - _from) / (_to - _from) :
                   _value <= _to ? 1 : _value >= _from ? 0 : (_value - _from) / (_to - _from);
        }

        /// <summary>
        /// Arguments come in (min, max, value) order, unlike Mathf.Clamp.
        /// </summary>
        public static float clamp(float _min, float _max, float _value)
        {
            return _value < _min ? _min : _value > _max ? _max : _value;
        }
        // from [_minIn, _maxIn] to [_minOut, _maxOut]
        public static float homotheticTransform(float _minIn, float _maxIn, float _minOut, float _maxOut, float _value)
        {
            // The input is clamped before mapping, so out-of-range values land on the output
            // bounds. Example: [0, 10] to [100, 200] maps 2.5 to 125 and 15 to 200.
            var value = Mathf.Clamp(_value, _minIn, _maxIn);
            var t = (value - _minIn) / (_maxIn - _minIn);
            return Mathf.Lerp(_minOut, _maxOut, t);
        }
        public static Vector2 lerp(Vector2 _from, Vector2 _to, float _t)
        {
            return new Vector2(
                    _from.x + (_to.x - _from.x) * _t,
                    _from.y + (_to.y - _from.y) * _t
                    );
        }
        public static Vector3 lerp(Vector3 _from, Vector3 _to, float _t)
        {
            return new Vector3(
                    _from.x + (_to.x - _from.x) * _t,
                    _from.y + (_to.y - _from.y) * _t,
                    _from.z + (_to.z - _from.z) * _t
                    );
        }
        public static Vector4 lerp(Vector4 _from, Vector4 _to, float _t)
        {
            return new Vector4(
                    _from.x + (_to.x - _from.x) * _t,
                    _from.y + (_to.y - _from.y) * _t,
                    _from.z + (_to.z - _from.z) * _t,
                    _from.w + (_to.w - _from.w) * _t
                    );
        }
        public static Vector2 lerp01(Vector2 _from, Vector2 _to, float _t)
        {
            _t = Mathf.Clamp01(_t);
            return new Vector2(
                    _from.x + (_to.x - _from.x) * _t,
                    _from.y + (_to.y - _from.y) * _t
                    );
        }
        public static Vector3 lerp01(Vector3 _from, Vector3 _to, float _t)
        {
            _t = Mathf.Clamp01(_t);
            return new Vector3(
                    _from.x + (_to.x - _from.x) * _t,
                    _from.y + (_to.y - _from.y) * _t,
                    _from.z + (_to.z - _from.z) * _t
                    );
        }
        public static Vector4 lerp01(Vector4 _from, Vector4 _to, float _t)
        {
            _t = Mathf.Clamp01(_t);
            return new Vector4(
                    _from.x + (_to.x - _from.x) * _t,
                    _from.y + (_to.y - _from.y) * _t,
                    _from.z + (_to.z - _from.z) * _t,
                    _from.w + (_to.w - _from.w) * _t
                    );
        }

        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 gives 2.
        /// </summary>
        public static float round(float _value)
        {
            return (float)Math.Round(_value);
        }
        /// <summary>
        /// Any value rounding to zero, including small negatives, gives 1.
        /// </summary>
        public static float roundOrOne(float _value)
        {
            _value = round(_value);
            return _value == 0 ? 1.0f : _value;
        }
        /// <summary>
        /// Rounds half of (value + 1) and maps it back to an odd number. Example: 3.2 gives 2.1,
        /// rounded to 2, result 3; 5.9 gives 3.45, rounded to 3, result 5.
        /// </summary>
        public static float roundToOdd(float _value)
        {
            return 2.0f * Mathf.Round((_value + 1.0f) * 0.5f) - 1.0f;
        }
        /// <summary>
        /// Rounds half the value and doubles it. Example: 3.2 gives 1.6, rounded to 2, result 4.
        /// </summary>
        public static float roundToEven(float _value)
        {
            return 2.0f * Mathf.Round(_value * 0.5f);
        }
        public static float abs(float _value)
        {
            return (float)Math.Abs(_value);
        }
        public static float floor(float _value)
        {
            return (float)Math.Floor(_value);
        }
        public static float ceil(float _value)
        {
            return (float)Math.Ceiling(_value);
        }
        public static float min(float _value1, float _value2)
        {
            return Math.Min(_value1, _value2);
        }
        public static float max(float _value1, float _value2)
        {
            return Math.Max(_value1, _value2);
        }
        public static int min(int _value1, int _value2)
        {
            return Math.Min(_value1, _value2);
        }
        public static int max(int _value1, int _value2)
        {
            return Math.Max(_value1, _value2);
        }

        /// <summary>
        /// Intersects with the plane z = 0 and drops z when converting to Vector2.
        /// </summary>
        public static bool raycastOnPlaneXY(Ray _ray, out Vector2 _worldPos)
        {
            Vector3 res3;
            var result = raycastOnPlaneXY(_ray, 0.0f, out res3);
            _worldPos = res3;
            return result;
        }
        public static bool raycastOnPlaneXY(Ray _ray, float _depth, out Vector3 _worldPos)
        {
            // The plane has normal +z and passes through z = _depth. Plane.Raycast returns false
            // when the ray is parallel to the plane or the hit lies behind its origin, and then
            // _worldPos is zero.
            var plane = new Plane(Vector3.forward, new Vector3(0, 0, _depth));
            float distance;
            if (plane.Raycast(_ray, out distance))
            {
                _worldPos = _ray.GetPoint(distance);
                return true;
            }
            _worldPos = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Shared scratch buffers for the delegate, list and Bezier overloads; they grow on demand
        /// and are never shrunk.
        /// </summary>
        static Vector3[] tmpPoints = new Vector3[8];
        static Vector3[] tmpPolyLine = new Vector3[8];


        /// <summary>
        /// Moves a fraction dt * speed of the remaining gap, clamped to [0, 1], which gives
        /// exponential easing. It snaps to the target once the squared gap is under 1e-6. Example:
        /// 0 toward 10 with dt 0.1 and speed 5 moves half way, to 5.
        /// </summary>
        public static float interpolateTo(float _current, float _target, float _dt, float _speed)
        {
            var delta = _target - _current;
            if (delta * delta < 1.0e-6f)
            {
                return _target;
            }
            else
            {
                return _current + delta * Mathf.Clamp01(_dt * _speed);
            }
        }
        public static Vector2 interpolateTo(Vector2 _current, Vector2 _target, float _dt, float _speed)
        {
            var delta = _target - _current;
            if (delta.sqrMagnitude < 1.0e-6f)
            {
                return _target;
            }
            else
            {
                return _current + delta * Mathf.Clamp01(_dt * _speed);
            }
        }
        public static Vector3 interpolateTo(Vector3 _current, Vector3 _target, float _dt, float _speed)
        {
            var delta = _target - _current;
            if (delta.sqrMagnitude < 1.0e-6f)
            {
                return _target;
            }
            else
            {
                return _current + delta * Mathf.Clamp01(_dt * _speed);
            }
        }
        /// <summary>
        /// Same easing as the Vector3 overload, but it returns true on the call that snaps to the
        /// target; _espilon is compared with the squared distance.
        /// </summary>
        public static bool interpolateTo(Vector3 _current, Vector3 _target, float _dt, float _speed, out Vector3 _next, float _espilon = 1.0e-6f)
        {
            var delta = _target - _current;
            if (delta.sqrMagnitude < _espilon)
            {
                _next = _target;
                return true;
            }
            else
            {
                _next = _current + delta * Mathf.Clamp01(_dt * _speed);
                return false;
            }
        }
        /// <summary>
        /// Moves a fixed distance dt * speed toward the target and lands on it exactly once the
        /// remaining distance is no more than one step. Example: (0,0) toward (3,4) with step 1
        /// gives (0.6, 0.8). When already at the target it returns the target without dividing.
        /// </summary>
        public static Vector2 interpolateConstantTo(Vector2 _current, Vector2 _target, float _dt, float _speed)
        {
            var delta = _target - _current;
            var magnitude = delta.magnitude;
            var step = _dt * _speed;

            if (magnitude > step)
            {
                return _current + (delta / magnitude) * step;
            }
            else
            {
                return _target;
            }
        }
        /// <summary>
        /// Returns true on the step that reaches the target, false while still moving.
        /// </summary>
        public static bool interpolateConstantTo(Vector2 _current, Vector2 _target, float _dt, float _speed, out Vector2 _next)
        {
            var delta = _target - _current;
            var magnitude = delta.magnitude;
            var step = _dt * _speed;

            if (magnitude > step)
            {
                _next = _current + (delta / magnitude) * step;
                return false;
            }
            else
            {
                _next = _target;
                return true;
            }
        }
        /// <summary>
        /// delta / deltaNormalized is the sign of the gap, so the step is applied in the right
        /// direction.
        /// </summary>
        public static float interpolateConstantTo(float _current, float _target, float _dt, float _speed)
        {
            var delta = _target - _current;
            var deltaNormalized = Mathf.Abs(delta);
            var step = _dt * _speed;

            if (deltaNormalized > step)
            {
                return _current + step * (delta / deltaNormalized);
            }
            else
            {
                return _target;
            }
        }
        public static bool interpolateConstantTo(float _current, float _target, float _dt, float _speed, out float _next)
        {
            var delta = _target - _current;
            var deltaNormalized = Mathf.Abs(delta);
            var step = _dt * _speed;

            if (deltaNormalized > step)
            {
                _next = _current + step * (delta / deltaNormalized);
                return false;
            }
            else
            {
                _next = _target;
                return true;
            }
        }

        public static float distanceToPlane(Vector2 _point, Vector2 _planePoint, Vector2 _planeNormal)
        {
            return (_point - _planePoint).dot(_planeNormal);
        }

        /// <summary>
        /// The distance test comes first, so a near-zero distance gives 0 even when speed is zero.
        /// The negated comparison also sends NaN speeds to float.MaxValue.
        /// </summary>
        public static float moveDuration(float _distance, float _speed)
        {
            if (_distance.approx(0.0f, 1.0e-6f))
            {
                return 0.0f;
            }
            if (!(_speed > 0))
            {
                return float.MaxValue;
            }
            return _distance / _speed;
        }
    }
}
