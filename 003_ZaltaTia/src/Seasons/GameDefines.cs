/*
 * Derives a branch bit mask from BranchId and lists the gameplay page dependencies by id.
 */
using System;

using UnityEngine;
using ZaltaTia;

namespace ZaltaTia.Seasons {
	// --------------------------------------------------------------------------------
	//	
	// gameplay pages
	[Flags]
	public enum BranchMask { 
		/// <summary>
		/// Bits follow BranchId: A is 1, B 2, C 4, D 8 and E 16, so All is 31. None and All are
		/// hidden from the Inspector.
		/// </summary>
		[HideInInspector] None = 0,
		A = 1<<(int)BranchId.A ,		
		B = 1<<(int)BranchId.B ,	
		C = 1<<(int)BranchId.C ,	
		D = 1<<(int)BranchId.D ,	
		E = 1<<(int)BranchId.E ,	
		[HideInInspector] All = A|B|C|D|E,
	}
	
	
	//--------------------------------------------------------------------------------
	// gameplay pages 
	public enum GameplayPageDependencyId {
		None,
		/// <summary>
		/// Invalid is an alias of None, both 0; the other ids count up from 1.
		/// </summary>
		Invalid = None,

		TeaseAltarTallgrass,
		TeaseAltarLake,
		TeaseAltarCave,
		TeaseAltarMountain,

		TallgrassForeground,
		TallgrassBackground,
		FoliageTop,

		SwampSurface,
		SwampUnderGround,
		SwampSurfaceAltar,

		HubRealWorld,

		BearAwaken,
		BearShowWindstone,

		SpiritIntro,
		HubNightmare,

        Glade,

		IndoorPage,
		IndoorHangoutPage,
		WorldOutdoor,
		CharacterCreationPage,

		Intro,
		EpilogueTOWR,
		EpilogueREX,
		EpilogueFLWR,
    }
}
