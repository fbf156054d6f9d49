using UnityEngine;

namespace ZaltaTia
{
	public static class RandomExt
	{
		/// <summary>
		/// In [0, 1).
		/// </summary>
		public static float nextFloat(this System.Random _this)
		{
			return (float)_this.NextDouble();
		}

		/// <summary>
		/// A random int in [_min, _max) other than _last, unless the range holds a single value.
		/// </summary>
		public static int randomNoImmediateRepeat(int _last, int _min, int _max)
		{
			if (_max - _min < 2)
			{
				return _min;
			}
			int value = Random.Range(_min, _max - 1);
			// The range without _last is one shorter; values from _last up shift by one.
			if (value >= _last && _last >= _min && _last < _max)
			{
				value++;
			}
			return value;
		}
	}
}
