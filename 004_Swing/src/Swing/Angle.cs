using System;
using UnityEngine;

namespace Swing {
	/// <summary>
	/// An angle stored in radians, counter-clockwise from +X.
	/// </summary>
	[Serializable]
	public struct Angle {
		[SerializeField] float m_rad;

		public Angle(float _rad) {
			m_rad = _rad;
		}

		public Angle(Vector2 _direction) {
			m_rad = Mathf.Atan2(_direction.y, _direction.x);
		}

		public float rad {
			get { return m_rad; }
			set { m_rad = value; }
		}

		public float deg {
			get { return m_rad * Mathf.Rad2Deg; }
			set { m_rad = value * Mathf.Deg2Rad; }
		}

		public float cos { get { return Mathf.Cos(m_rad); } }
		public float sin { get { return Mathf.Sin(m_rad); } }

		public static Angle zero { get { return new Angle(0f); } }
		public static Angle pi { get { return new Angle(Mathf.PI); } }
		public static Angle piBy2 { get { return new Angle(Mathf.PI * 0.5f); } }

		public static Angle fromDegrees(float _deg) {
			return new Angle(_deg * Mathf.Deg2Rad);
		}

		public static Angle fromDirection(Vector2 _direction) {
			return new Angle(_direction);
		}

		public static Angle fromVector(Vector2 _vector) {
			return new Angle(_vector);
		}

		/// <summary>
		/// Signed angle turning _from onto _to, in [-π, π].
		/// </summary>
		public static Angle betweenDirections(Vector2 _from, Vector2 _to) {
			return new Angle(Mathf.Atan2(_from.x * _to.y - _from.y * _to.x, _from.x * _to.x + _from.y * _to.y));
		}

		/// <summary>
		/// The turn from _from to _to, wrapped to [-π, π].
		/// </summary>
		public static Angle getShortestDelta(Angle _from, Angle _to) {
			return new Angle(Math2d.wrapAngle(_to.m_rad - _from.m_rad));
		}

		public static Angle lerp(Angle _a, Angle _b, float _t) {
			return new Angle(_a.m_rad + (_b.m_rad - _a.m_rad) * _t);
		}

		/// <summary>
		/// Where _value lies between _a and _b, measured along the shortest turns from _a.
		/// </summary>
		public static float inverseLerp(Angle _a, Angle _b, Angle _value) {
			float range = getShortestDelta(_a, _b).m_rad;
			if (range == 0f)
				return 0f;
			return Mathf.Clamp01(getShortestDelta(_a, _value).m_rad / range);
		}

		public Vector2 toDirection() {
			return new Vector2(Mathf.Cos(m_rad), Mathf.Sin(m_rad));
		}

		public Quaternion toQuaternion() {
			return Quaternion.Euler(0f, 0f, deg);
		}

		/// <summary>
		/// Wraps this angle to [-π, π].
		/// </summary>
		public void wrap() {
			m_rad = Math2d.wrapAngle(m_rad);
		}

		public Angle wrapped { get { return new Angle(Math2d.wrapAngle(m_rad)); } }

		/// <summary>
		/// The same direction in [0, 2π).
		/// </summary>
		public Angle wrapped2Pi { get { return new Angle(Math2d.wrapAngle2Pi(m_rad)); } }

		public void clamp(Angle _min, Angle _max) {
			m_rad = Mathf.Clamp(m_rad, _min.m_rad, _max.m_rad);
		}

		/// <summary>
		/// Length of the arc this angle spans on a circle of radius _radius.
		/// </summary>
		public float arcLength(float _radius) {
			return Mathf.Abs(m_rad) * _radius;
		}

		public bool approx(Angle _other, float _epsilon = 0.00001f) {
			return m_rad.approx(_other.m_rad, _epsilon);
		}

		public static Angle operator +(Angle _a, Angle _b) { return new Angle(_a.m_rad + _b.m_rad); }
		public static Angle operator -(Angle _a, Angle _b) { return new Angle(_a.m_rad - _b.m_rad); }
		public static Angle operator -(Angle _a) { return new Angle(-_a.m_rad); }
		public static Angle operator *(Angle _a, float _f) { return new Angle(_a.m_rad * _f); }
		public static Angle operator *(float _f, Angle _a) { return new Angle(_a.m_rad * _f); }
		public static Angle operator /(Angle _a, float _f) { return new Angle(_a.m_rad / _f); }
		public static float operator /(Angle _a, Angle _b) { return _a.m_rad / _b.m_rad; }
		public static bool operator <(Angle _a, Angle _b) { return _a.m_rad < _b.m_rad; }
		public static bool operator >(Angle _a, Angle _b) { return _a.m_rad > _b.m_rad; }

		public override string ToString() {
			return deg + "°";
		}
	}
}
