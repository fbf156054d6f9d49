/*
 * Enumerates the markers that cutscene scripts pass to blueprints, and gives each cutscene a fixed
 * number.
 */
using UnityEngine;

using ZaltaTia;

namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	// script communication to blueprint
	public enum CinematicPathMarkerType {
		Invalid,
		/// <summary>
		/// None is an alias of Invalid; both are 0.
		/// </summary>
		None = Invalid,
		FrescoRevealBegin,
		FrescoRevealEnd,
		SeasonSpiritHubArrivalBegin,
		SeasonSpiritHubArrivalEnd,
	}

	//--------------------------------------------------------------------------------
	//
	public enum CutsceneId {
		Invalid					=-1,

		/// <summary>
		/// The leading zeros change nothing, so 0003 is 3. No member is 0, so a default CutsceneId
		/// matches no cutscene, and Invalid is -1.
		/// </summary>
		AltarSwamp				= 0003,
		BearAltarDoneDependingProgress=4,

		WinterFragmentWaitInHub	=5,
		AutumnFragmentWaitInHub	=6,
		SpringFragmentWaitInHub	=7,
		SummerFragmentWaitInHub	=8,

		BearAwaken				= 9,
		BearShowWindstone		=10,
		SeasonSpiritFirstTimeChangeSeason=11,

		BearPiouPiouInHub		= 12,
		CranePiouPiouInHub		= 13,
		EelPiouPiouInHub		= 14,
		CicadaPiouPiouInHub		= 15,
	}
}
