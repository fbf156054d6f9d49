/*
 * Lets a set of story regions, A1 through E3, be stored and tested as one int.
 */
using System;

namespace ZaltaTia.Seasons {
	//================================================================================
	//
	[Flags]
	public enum RegionMask {
		/// <summary>
		/// Each bit is 1 shifted by its RegionId, as WorldExt.hasFlag tests it.
		/// </summary>
		None = 0,
		A1 = 1 << (int)RegionId.A1,
		A2 = 1 << (int)RegionId.A2,
		A3 = 1 << (int)RegionId.A3,
		B1 = 1 << (int)RegionId.B1,
		B2 = 1 << (int)RegionId.B2,
		B3 = 1 << (int)RegionId.B3,
		C1 = 1 << (int)RegionId.C1,
		C2 = 1 << (int)RegionId.C2,
		C3 = 1 << (int)RegionId.C3,
		D1 = 1 << (int)RegionId.D1,
		D2 = 1 << (int)RegionId.D2,
		D3 = 1 << (int)RegionId.D3,
		E0 = 1 << (int)RegionId.E0,
		E1 = 1 << (int)RegionId.E1,
		E2 = 1 << (int)RegionId.E2,
		/// <summary>
		/// E3 has RegionId value 15, so the mask uses bits 0 to 15; CE and the X regions have no
		/// bit.
		/// </summary>
		E3 = 1 << (int)RegionId.E3,
	}
}
