/*
 * Names two hero statistics and the kinds of hint; HintType.Invalid is 0, the default value.
 */
using UnityEngine;

using ZaltaTia;

namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum HeroStat {
		SeasonChange,
		Yap
	}
	//================================================================================
	//
	//--------------------------------------------------------------------------------
	//
	public enum HintType {
		Invalid,
		Yap,
		Move,
		Jump,
		ChangeSeason
	}
}
