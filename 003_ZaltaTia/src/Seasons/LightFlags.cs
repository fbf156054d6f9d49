/*
 * Bit flags for the light passes. FrontAndBack sets both bits.
 */
using System;

namespace ZaltaTia.Seasons
{
	[Flags]
	public enum LightFlags
	{
		None = 0,
		Front = 1 << 0,
		Back = 1 << 1,
		FrontAndBack = Front | Back,
	}
}
