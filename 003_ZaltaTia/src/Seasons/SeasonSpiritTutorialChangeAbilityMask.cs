/*
 * Flags over SeasonSpiritTutorialChangeAbility bit indices: YapPreview 1, ChangeSeason 2,
 * CutsceneOnNextSeasonChange 4, so several abilities fit in one value.
 */
using System;

namespace ZaltaTia.Seasons {
	//================================================================================
	//
	[Flags]
	public enum SeasonSpiritTutorialChangeAbilityMask {
		YapPreview = 1 << (int)SeasonSpiritTutorialChangeAbility.YapPreview,
		ChangeSeason = 1 << (int)SeasonSpiritTutorialChangeAbility.ChangeSeason,
		CutsceneOnNextSeasonChange = 1 << (int)SeasonSpiritTutorialChangeAbility.CutsceneOnNextSeasonChange,
	}
}
