using System;

namespace Swing {
	/// <summary>
	/// A [min, max] interval of angles.
	/// </summary>
	[Serializable]
	public struct AngleRange {
		public Angle min;
		public Angle max;

		public AngleRange(Angle _min, Angle _max) {
			min = _min;
			max = _max;
		}
	}
}
