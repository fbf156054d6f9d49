using UnityEngine;

namespace Swing {
	public static class Vector2Ext {
		public static Vector2 uniform(float _value) {
			return new Vector2(_value, _value);
		}

		public static float sqrDistance(Vector2 _a, Vector2 _b) {
			return (_b - _a).sqrMagnitude;
		}

		/// <summary>
		/// Turned a quarter counter-clockwise.
		/// </summary>
		public static Vector2 perpendicular(this Vector2 _this) {
			return new Vector2(-_this.y, _this.x);
		}

		/// <summary>
		/// Turned a quarter clockwise.
		/// </summary>
		public static Vector2 inversePerpendicular(this Vector2 _this) {
			return new Vector2(_this.y, -_this.x);
		}

		public static float dot(this Vector2 _a, Vector2 _b) {
			return _a.x * _b.x + _a.y * _b.y;
		}

		/// <summary>
		/// The z of _b × _a, as the stick code's corner test reads it: positive when _b turns
		/// clockwise from _a.
		/// </summary>
		public static float cross(Vector2 _a, Vector2 _b) {
			return _a.y * _b.x - _a.x * _b.y;
		}

		/// <summary>
		/// The part of _this along _onNormal, which must be unit length.
		/// </summary>
		public static Vector2 project(this Vector2 _this, Vector2 _onNormal) {
			return _onNormal * (_this.x * _onNormal.x + _this.y * _onNormal.y);
		}

		/// <summary>
		/// Turns the unit direction _from toward _to by the fraction _t of the angle between them.
		/// </summary>
		public static Vector2 lerpDirection(this Vector2 _from, Vector2 _to, float _t) {
			Angle delta = Angle.betweenDirections(_from, _to);
			return _from.rotate(delta * _t);
		}

		public static Vector2 slerp(this Vector2 _from, Vector2 _to, float _t) {
			return _from.lerpDirection(_to, _t);
		}

		/// <summary>
		/// The angle of a unit direction.
		/// </summary>
		/// <summary>
		/// Both coordinates within _epsilon of _other's.
		/// </summary>
		public static bool approx(this Vector2 _this, Vector2 _other, float _epsilon = 0.00001f) {
			return _this.x.approx(_other.x, _epsilon) && _this.y.approx(_other.y, _epsilon);
		}

		public static Vector2 interpolateTo(this Vector2 _current, Vector2 _target, float _dt, float _speed) {
			return Math2d.interpolateTo(_current, _target, _dt, _speed);
		}

		public static float getAngleFast(this Vector2 _this) {
			return Math2d.getAngleFast(_this);
		}

		public static Angle toAngleFast(this Vector2 _this) {
			return new Angle(Math2d.getAngleFast(_this));
		}

		public static Vector2 rotate(this Vector2 _this, Angle _angle) {
			return _this.rotate(_angle.cos, _angle.sin);
		}

		public static Vector2 rotate(this Vector2 _this, float _rad) {
			return _this.rotate(Mathf.Cos(_rad), Mathf.Sin(_rad));
		}

		public static Vector2 rotate(this Vector2 _this, float _cos, float _sin) {
			return new Vector2(_this.x * _cos - _this.y * _sin, _this.x * _sin + _this.y * _cos);
		}

		public static Vector2 normalized(this Vector2 _this, out float _length) {
			_length = _this.magnitude;
			return _length > 0f ? _this / _length : Vector2.zero;
		}

		public static Vector2 normalizedOr0(this Vector2 _this) {
			float length = _this.magnitude;
			return length > 1e-5f ? _this / length : Vector2.zero;
		}

		public static Vector2 mult(this Vector2 _a, Vector2 _b) {
			return new Vector2(_a.x * _b.x, _a.y * _b.y);
		}

		public static Vector3 withZ(this Vector2 _this, float _z) {
			return new Vector3(_this.x, _this.y, _z);
		}

		public static Vector2 x(this Vector2 _this, float x) {
			return new Vector2(x, _this.y);
		}

		public static Vector2 y(this Vector2 _this, float y) {
			return new Vector2(_this.x, y);
		}

		public static Vector3 z(this Vector2 _this, float z) {
			return new Vector3(_this.x, _this.y, z);
		}

		public static Vector4 concat(this Vector2 _a, Vector2 _b) {
			return new Vector4(_a.x, _a.y, _b.x, _b.y);
		}

		/// <summary>
		/// True when both coordinates are below _other's.
		/// </summary>
		public static bool lesser(this Vector2 _this, Vector2 _other) {
			return _this.x < _other.x && _this.y < _other.y;
		}

		public static bool greater(this Vector2 _this, Vector2 _other) {
			return _this.x > _other.x && _this.y > _other.y;
		}

		/// <summary>
		/// _this turned by _angle about _center.
		/// </summary>
		public static Vector2 rotateAround(this Vector2 _this, Vector2 _center, Angle _angle) {
			return _center + (_this - _center).rotate(_angle);
		}
	}

	public static class Vector3Ext {
		public static Vector3 uniform(float _value) {
			return new Vector3(_value, _value, _value);
		}

		/// <summary>
		/// Turned a quarter counter-clockwise in the XY plane, z dropped.
		/// </summary>
		public static Vector3 perpendicular(this Vector3 _this) {
			return new Vector3(-_this.y, _this.x, 0f);
		}

		/// <summary>
		/// Turned about Z.
		/// </summary>
		public static Vector3 rotate(this Vector3 _this, Angle _angle) {
			float c = _angle.cos, s = _angle.sin;
			return new Vector3(_this.x * c - _this.y * s, _this.x * s + _this.y * c, _this.z);
		}

		public static Vector3 rotate(this Vector3 _this, float _cos, float _sin) {
			return new Vector3(_this.x * _cos - _this.y * _sin, _this.x * _sin + _this.y * _cos, _this.z);
		}

		/// <summary>
		/// The angle of the XY part.
		/// </summary>
		public static Angle toAngleFast(this Vector3 _this) {
			return ((Vector2)_this).toAngleFast();
		}

		public static Vector3 normalized(this Vector3 _this, out float _length) {
			_length = _this.magnitude;
			return _length > 0f ? _this / _length : Vector3.zero;
		}

		public static Vector3 mult(this Vector3 _a, Vector3 _b) {
			return Vector3.Scale(_a, _b);
		}

		public static Vector3 mult(this Vector3 _this, float _x, float _y, float _z) {
			return new Vector3(_this.x * _x, _this.y * _y, _this.z * _z);
		}

		public static Vector3 x(this Vector3 _this, float x) {
			return new Vector3(x, _this.y, _this.z);
		}

		public static Vector3 y(this Vector3 _this, float y) {
			return new Vector3(_this.x, y, _this.z);
		}

		public static Vector3 z(this Vector3 _this, float z) {
			return new Vector3(_this.x, _this.y, z);
		}

		public static Vector2 xy(this Vector3 _this) {
			return new Vector2(_this.x, _this.y);
		}

		public static Vector3 xy(this Vector3 _this, Vector2 _xy) {
			return new Vector3(_xy.x, _xy.y, _this.z);
		}
	}
}
