/*
 * One bit per SubSceneType: LD is 1, LA 2, SD 4, and All is 7.
 */
using System;

namespace ZaltaTia.Seasons {
	//================================================================================
	//
	[Flags]
	public enum SubSceneTypeMask {
		LD = 1 << (int)SubSceneType.LD,
		LA = 1 << (int)SubSceneType.LA,
		SD = 1 << (int)SubSceneType.SD,
		All = LD | LA | SD,
	}
}
