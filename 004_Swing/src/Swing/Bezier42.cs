using UnityEngine;

namespace Swing {
	/// <summary>
	/// A cubic Bezier curve over Vector2 values, from p0 to p3 with control points p1 and p2.
	/// </summary>
	[System.Serializable]
	public struct Bezier42 {
		public Vector2 p0;
		public Vector2 p1;
		public Vector2 p2;
		public Vector2 p3;

		public Bezier42(Vector2 _p0, Vector2 _p1, Vector2 _p2, Vector2 _p3) {
			p0 = _p0;
			p1 = _p1;
			p2 = _p2;
			p3 = _p3;
		}

		public Vector2 getPos(float _t) {
			float u = 1f - _t;
			return p0 * (u * u * u) + p1 * (3f * u * u * _t) + p2 * (3f * u * _t * _t) + p3 * (_t * _t * _t);
		}

		public Vector2 evaluate(float _t) {
			return getPos(_t);
		}

		/// <summary>
		/// The derivative along t.
		/// </summary>
		public Vector2 getTan(float _t) {
			float u = 1f - _t;
			return (p1 - p0) * (3f * u * u) + (p2 - p1) * (6f * u * _t) + (p3 - p2) * (3f * _t * _t);
		}

		public Vector2 getDir(float _t) {
			Vector2 tan = getTan(_t);
			return tan.normalized;
		}

		/// <summary>
		/// The direction turned a quarter counter-clockwise.
		/// </summary>
		public Vector2 getNormal(float _t) {
			Vector2 dir = getDir(_t);
			return new Vector2(-dir.y, dir.x);
		}
	}
}
