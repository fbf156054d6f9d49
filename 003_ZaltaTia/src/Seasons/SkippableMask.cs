/*
 * Flags over SkipFlag bit indices; only None, zero, is named.
 */
using System;

namespace ZaltaTia.Seasons {
	//================================================================================
	//
	[Flags]
	public enum SkippableMask {
		None = 0,
	}
}
