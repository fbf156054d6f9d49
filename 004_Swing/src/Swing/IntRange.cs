using System;

namespace Swing {
	/// <summary>
	/// A [min, max] interval of ints.
	/// </summary>
	[Serializable]
	public struct IntRange {
		public int min;
		public int max;

		public IntRange(int _min, int _max) {
			min = _min;
			max = _max;
		}
	}
}
