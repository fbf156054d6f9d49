namespace Swing {
	/// <summary>
	/// Bit tests on int masks.
	/// </summary>
	public static class BitMaskUtility {
		/// <summary>
		/// True when every bit of _flag is set in _mask.
		/// </summary>
		public static bool hasFlag(int _mask, int _flag) {
			return (_mask & _flag) == _flag;
		}

		public static bool hasAnyFlag(int _mask) {
			return _mask != 0;
		}

		public static bool hasAnyFlag(int _mask, int _flags) {
			return (_mask & _flags) != 0;
		}

		public static int setFlag(int _mask, int _flag) {
			return _mask | _flag;
		}

		public static int unsetFlag(int _mask, int _flag) {
			return _mask & ~_flag;
		}

	}
}
