using UnityEngine;

namespace Swing {
	/// <summary>
	/// A cubic Bezier curve over Vector3 values, from p0 to p3 with control points p1 and p2.
	/// </summary>
	[System.Serializable]
	public struct Bezier43 {
		public Vector3 p0;
		public Vector3 p1;
		public Vector3 p2;
		public Vector3 p3;

		public Bezier43(Vector3 _p0, Vector3 _p1, Vector3 _p2, Vector3 _p3) {
			p0 = _p0;
			p1 = _p1;
			p2 = _p2;
			p3 = _p3;
		}

		/// <summary>
		/// A straight segment with control points at its thirds, so t runs at constant speed.
		/// </summary>
		public static Bezier43 linear(Vector3 _from, Vector3 _to) {
			Vector3 third = (_to - _from) * (1f / 3f);
			return new Bezier43(_from, _from + third, _to - third, _to);
		}

		public Vector3 getPos(float _t) {
			float u = 1f - _t;
			return p0 * (u * u * u) + p1 * (3f * u * u * _t) + p2 * (3f * u * _t * _t) + p3 * (_t * _t * _t);
		}

		/// <summary>
		/// The derivative along t.
		/// </summary>
		public Vector3 getTan(float _t) {
			float u = 1f - _t;
			return (p1 - p0) * (3f * u * u) + (p2 - p1) * (6f * u * _t) + (p3 - p2) * (3f * _t * _t);
		}

		public Vector3 getDir(float _t) {
			Vector3 tan = getTan(_t);
			return tan.normalized;
		}

		/// <summary>
		/// The direction turned a quarter counter-clockwise in the XY plane.
		/// </summary>
		public Vector3 getNormal(float _t) {
			Vector3 dir = getDir(_t);
			return new Vector3(-dir.y, dir.x, 0f);
		}

		/// <summary>
		/// Leaves _p0 along _dir0 and reaches _p3 travelling along _dir3. Control points sit
		/// _tension times the chord length along each direction.
		/// </summary>
		public static Bezier43 fromPointsAnDir(Vector3 _p0, Vector3 _dir0, Vector3 _p3, Vector3 _dir3, float _tension = 0.5f) {
			float d = (_p3 - _p0).magnitude * _tension;
			return new Bezier43(_p0, _p0 + _dir0 * d, _p3 - _dir3 * d, _p3);
		}

		/// <summary>
		/// The part of the curve from t 0 to _t, as a curve of its own (de Casteljau).
		/// </summary>
		public Bezier43 splitLeft(float _t) {
			Vector3 a = Vector3.Lerp(p0, p1, _t), b = Vector3.Lerp(p1, p2, _t), c = Vector3.Lerp(p2, p3, _t);
			Vector3 d = Vector3.Lerp(a, b, _t), e = Vector3.Lerp(b, c, _t);
			return new Bezier43(p0, a, d, Vector3.Lerp(d, e, _t));
		}

		/// <summary>
		/// Sums _sampleCount chords taken every _sampleStep along t.
		/// </summary>
		public float evaluateLength(int _sampleCount, float _sampleStep) {
			float length = 0f;
			Vector3 prev = p0;
			for (int i = 1; i <= _sampleCount; i++) {
				Vector3 pos = getPos(i * _sampleStep);
				length += (pos - prev).magnitude;
				prev = pos;
			}
			return length;
		}

		public float evaluateLength(int _sampleCount) {
			return evaluateLength(_sampleCount, 1f / _sampleCount);
		}
	}
}
