/*
 * Extension methods that map each of the four branches A to D onto a season and onto fixed
 * regions. isAssociatedToSeason is the guard callers can check first, because the three mapping
 * methods throw ArgumentOutOfRangeException for any other branch value.
 */
using System;
using Swing;
using ZaltaTia;


namespace ZaltaTia.Seasons
{
	public static class BranchIdExt
	{
		/// <summary>
		/// Returns true for exactly the four branches that the mapping methods below accept. Any
		/// other value, such as E, gives false.
		/// </summary>
		public static bool isAssociatedToSeason(this BranchId _this)
		{
			switch (_this)
			{
				case BranchId.A:
				case BranchId.B:
				case BranchId.C:
				case BranchId.D:
					return true;

				default:
					return false;
			}
		}

		public static Season associatedSeason(this BranchId _this)
		{
			switch (_this)
			{
				case BranchId.A:
					return Season.Winter;
				case BranchId.B:
					return Season.Autumn;
				case BranchId.C:
					return Season.Spring;
				case BranchId.D:
					return Season.Summer;
				default:
					throw new ArgumentOutOfRangeException("_this");
			}
		}

		/// <summary>
		/// Gives the first region of the branch's letter, e.g. B maps to B1.
		/// </summary>
		public static RegionId associatedRegion1(this BranchId _this)
		{
			switch (_this)
			{
				case BranchId.A:
					return RegionId.A1;
				case BranchId.B:
					return RegionId.B1;
				case BranchId.C:
					return RegionId.C1;
				case BranchId.D:
					return RegionId.D1;
				default:
					throw new ArgumentOutOfRangeException("_this");
			}
		}

		/// <summary>
		/// A, B and C map to the same regions as associatedRegion1, but D maps to D3 instead of D1.
		/// </summary>
		public static RegionId altarTeaseRegion(this BranchId _this)
		{
			switch (_this)
			{
				case BranchId.A:
					return RegionId.A1;
				case BranchId.B:
					return RegionId.B1;
				case BranchId.C:
					return RegionId.C1;
				case BranchId.D:
					return RegionId.D3;
				default:
					throw new ArgumentOutOfRangeException("_this");
			}
		}

		/// <summary>
		/// Gives the second region of the branch's letter, e.g. C maps to C2.
		/// </summary>
		public static RegionId associatedRegion2(this BranchId _this)
		{
			switch (_this)
			{
				case BranchId.A:
					return RegionId.A2;
				case BranchId.B:
					return RegionId.B2;
				case BranchId.C:
					return RegionId.C2;
				case BranchId.D:
					return RegionId.D2;
				default:
					throw new ArgumentOutOfRangeException("_this");
			}
		}
	}
}
