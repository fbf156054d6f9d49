using UnityEngine;

namespace Swing {
	/// <summary>
	/// A cubic Bezier curve over Vector4 values, from p0 to p3 with control points p1 and p2.
	/// </summary>
	[System.Serializable]
	public struct Bezier44 {
		public Vector4 p0;
		public Vector4 p1;
		public Vector4 p2;
		public Vector4 p3;

		public Bezier44(Vector4 _p0, Vector4 _p1, Vector4 _p2, Vector4 _p3) {
			p0 = _p0;
			p1 = _p1;
			p2 = _p2;
			p3 = _p3;
		}

		/// <summary>
		/// A straight segment with control points at its thirds, so t runs at constant speed.
		/// </summary>
		public static Bezier44 linear(Vector4 _from, Vector4 _to) {
			Vector4 third = (_to - _from) * (1f / 3f);
			return new Bezier44(_from, _from + third, _to - third, _to);
		}

		public Vector4 getPos(float _t) {
			float u = 1f - _t;
			return p0 * (u * u * u) + p1 * (3f * u * u * _t) + p2 * (3f * u * _t * _t) + p3 * (_t * _t * _t);
		}
	}
}
