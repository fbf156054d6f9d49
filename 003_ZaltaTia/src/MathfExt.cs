using UnityEngine;

namespace ZaltaTia
{
	public static class MathfExt
	{
		/// <summary>
		/// Smoothstep of _t in [0, 1]: slow at both ends, 0.5 at 0.5.
		/// </summary>
		public static float smooth(float _t)
		{
			return _t * _t * (3f - 2f * _t);
		}

		/// <summary>
		/// The argument farther from zero, sign kept: maxAbs(0.3, -0.5) is -0.5.
		/// </summary>
		public static float maxAbs(float _a, float _b)
		{
			return Mathf.Abs(_a) >= Mathf.Abs(_b) ? _a : _b;
		}
	}
}
