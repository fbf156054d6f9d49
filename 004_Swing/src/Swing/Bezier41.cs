using UnityEngine;

namespace Swing {
	/// <summary>
	/// A cubic Bezier curve over float values, from p0 to p3 with control points p1 and p2.
	/// </summary>
	[System.Serializable]
	public struct Bezier41 {
		public float p0;
		public float p1;
		public float p2;
		public float p3;

		public Bezier41(float _p0, float _p1, float _p2, float _p3) {
			p0 = _p0;
			p1 = _p1;
			p2 = _p2;
			p3 = _p3;
		}

		/// <summary>
		/// A straight segment with control points at its thirds, so t runs at constant speed.
		/// </summary>
		public static Bezier41 linear(float _from, float _to) {
			float third = (_to - _from) * (1f / 3f);
			return new Bezier41(_from, _from + third, _to - third, _to);
		}

		public float getPos(float _t) {
			float u = 1f - _t;
			return p0 * (u * u * u) + p1 * (3f * u * u * _t) + p2 * (3f * u * _t * _t) + p3 * (_t * _t * _t);
		}

		/// <summary>
		/// The derivative along t.
		/// </summary>
		public float getTan(float _t) {
			float u = 1f - _t;
			return (p1 - p0) * (3f * u * u) + (p2 - p1) * (6f * u * _t) + (p3 - p2) * (3f * _t * _t);
		}

		public float getDir(float _t) {
			float tan = getTan(_t);
			return tan > 0f ? 1f : (tan < 0f ? -1f : 0f);
		}
	}
}
