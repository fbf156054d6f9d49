using System;

namespace ZaltaTia.Seasons {
	//================================================================================
	//
	[Flags]
	public enum SeasonMask {
		/// <summary>
		/// Each bit is 1 shifted by its Season value, so Spring is 1 and Winter is 8.
		/// </summary>
		Spring = 1 << (int)Season.Spring,
		Summer = 1 << (int)Season.Summer,
		Autumn = 1 << (int)Season.Autumn,
		Winter = 1 << (int)Season.Winter,
		All = Spring | Summer | Autumn | Winter,
	}
}
