using UnityEngine;

namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum RegionId {
		/// <summary>
		/// The world's region arrays and the labels are indexed by these values, so they run from
		/// 0 with no gap. Within a branch the regions follow each other (A1, A2, A3): a region's
		/// next one is its value + 1. The debug teleport walks A1 to CE.
		/// </summary>
		[ZaltaTia.Label("A1 - Creek",null)]
		A1,
		[ZaltaTia.Label("A2 - Ancestors",null)]
		A2,
		[ZaltaTia.Label("A3 - Island",null)]
		A3,
		[ZaltaTia.Label("B1 - Puddle",null)]
		B1,
		[ZaltaTia.Label("B2 - Quagmire",null)]
		B2,
		[ZaltaTia.Label("B3 - Underground",null)]
		B3,
		[ZaltaTia.Label("C1 - Well",null)]
		C1,
		[ZaltaTia.Label("C2 - Cascades",null)]
		C2,
		[ZaltaTia.Label("C3 - Depths",null)]
		C3,
		[ZaltaTia.Label("D1 - Ranges",null)]
		D1,
		[ZaltaTia.Label("D2 - Foliage",null)]
		D2,
		[ZaltaTia.Label("D3 - Peak",null)]
		D3,
		[ZaltaTia.Label("E0 - Roots",null)]
		E0,
		[ZaltaTia.Label("E1 - Sanctuary",null)]
		E1,
		[ZaltaTia.Label("E2 - Cocoon",null)]
		E2,
		[ZaltaTia.Label("E3 - Edge",null)]
		E3,
		[ZaltaTia.Label("CE - Credits",null)]
		CE,

		[ZaltaTia.Label("X - Branch Hub",null)]
		BranchHub,
		[ZaltaTia.Label("X - Branch Nightmare",null)]
		BranchNightmare,
		[ZaltaTia.Label("X - Dream",null)]
		Dream,
		[ZaltaTia.Label("X - Winter Outro",null)]
		WinterOutroTOWR,
		[ZaltaTia.Label("X - Autumn Outro",null)]
		AutumnOutroREX,
		[ZaltaTia.Label("X - Summer Outro",null)]
		SummerOutroFLWR,
		[ZaltaTia.Label("X - Region",null)]
		Region,
		[ZaltaTia.Label("X - Homestead",null)]
		Homestead,
		[ZaltaTia.Label("X - Boot",null)]
		Boot,
		[ZaltaTia.Label("X - Outdoor Combat",null)]
		OutdoorCombat,
		[ZaltaTia.Label("X - Indoor Combat",null)]
		IndoorCombat,
		[ZaltaTia.Label("X - Hangout Service",null)]
		HangoutService,

		[ZaltaTia.Label("- None",null)]
		None,
		[ZaltaTia.Label("- Invalid",null)]
		Invalid,
	}
}
