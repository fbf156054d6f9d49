using UnityEngine;

namespace Swing {
	public static class FloatExtensions {
		public static bool approx(this float _a, float _b, float _epsilon = 0.00001f) {
			return Mathf.Abs(_a - _b) <= _epsilon;
		}

		public static float sqr(this float _value) {
			return _value * _value;
		}

		/// <summary>
		/// Maps [0, 1] to [0, 255], clamping outside values.
		/// </summary>
		public static byte toByte(this float _value) {
			return (byte)Mathf.RoundToInt(Mathf.Clamp01(_value) * 255f);
		}

		public static float interpolateTo(this float _current, float _target, float _dt, float _speed) {
			return Math2d.interpolateTo(_current, _target, _dt, _speed);
		}

		/// <summary>
		/// False for NaN and infinities.
		/// </summary>
		public static bool isValid(this float _value) {
			return !float.IsNaN(_value) && !float.IsInfinity(_value);
		}

		/// <summary>
		/// Smoothstep of a value in [0, 1]: slow at both ends.
		/// </summary>
		public static float smooth(this float _t) {
			return _t * _t * (3f - 2f * _t);
		}

		public static Vector3 uniform(this float _value) {
			return new Vector3(_value, _value, _value);
		}

		public static float wrapAngle2Pi(this float _angle) {
			return Math2d.wrapAngle2Pi(_angle);
		}

		/// <summary>
		/// Marks a value as deliberately left unused.
		/// </summary>
		public static void UnusedValue(this float _value) {
		}
	}

	public static class IntExtensions {
		public static bool hasFlag(this int _mask, int _flag) {
			return (_mask & _flag) == _flag;
		}

		public static bool hasAnyFlag(this int _mask, int _flags) {
			return BitMaskUtility.hasAnyFlag(_mask, _flags);
		}

		public static int setFlag(this int _mask, int _flag) {
			return BitMaskUtility.setFlag(_mask, _flag);
		}
	}

	public static class BoolExtensions {
		public static int toInt(this bool _value) {
			return _value ? 1 : 0;
		}
	}
}
