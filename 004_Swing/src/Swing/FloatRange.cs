using System;
using UnityEngine;

namespace Swing {
	/// <summary>
	/// A [min, max] interval of floats.
	/// </summary>
	[Serializable]
	public struct FloatRange {
		public float min;
		public float max;

		public FloatRange(float _min, float _max) {
			min = _min;
			max = _max;
		}

		/// <summary>
		/// A single value gives the empty-width range [value, value].
		/// </summary>
		public static implicit operator FloatRange(float _value) {
			return new FloatRange(_value, _value);
		}

		public static FloatRange operator *(FloatRange _range, float _factor) {
			return new FloatRange(_range.min * _factor, _range.max * _factor);
		}

		public float lerp(float _t) {
			return Math2d.lerp(min, max, _t);
		}

		/// <summary>
		/// Maps [min, max] onto [0, 1], clamped.
		/// </summary>
		public float homotheticTransform01(float _value) {
			return Math2d.inverseLerpClamped(min, max, _value);
		}

		public float inverseLerpClamped(float _value) {
			return Math2d.inverseLerpClamped(min, max, _value);
		}

		/// <summary>
		/// A uniform pick in [min, max].
		/// </summary>
		public float random {
			get { return UnityEngine.Random.Range(min, max); }
		}
	}
}
