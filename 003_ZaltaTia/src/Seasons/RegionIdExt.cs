/*
 * Maps every region to its branch. Regions 1 to 3 of A to D go to their own letter, and E0 to E3
 * go to E. Any other value, including None, throws. defaultRegionId names E3 as the default
 * region.
 */
using System;


namespace ZaltaTia.Seasons
{
	public static class RegionIdExt
	{
		public const RegionId defaultRegionId = RegionId.E3;

		public static BranchId branchId(this RegionId _this)
		{
			switch (_this)
			{
				case RegionId.A1:
				case RegionId.A2:
				case RegionId.A3:
					return BranchId.A;
				case RegionId.B1:
				case RegionId.B2:
				case RegionId.B3:
					return BranchId.B;
				case RegionId.C1:
				case RegionId.C2:
				case RegionId.C3:
					return BranchId.C;
				case RegionId.D1:
				case RegionId.D2:
				case RegionId.D3:
					return BranchId.D;
				case RegionId.E0:
				case RegionId.E1:
				case RegionId.E2:
				case RegionId.E3:
					return BranchId.E;
				default:
					throw new ArgumentOutOfRangeException("_this");
			}
		}
	}
}
