/*
 * Helpers for the Season enum. They give one predicate per season, a mask test that defers to
 * SeasonMask, a sentinel Unknown value, cached arrays of the enum's values and names, and a
 * mapping from each season to a BranchId.
 */
using System;

namespace ZaltaTia.Seasons {
	public static class SeasonExtensions {
		public static bool isAutumn( this Season _this ) {
			return _this == Season.Autumn;
		}
		public static bool isWinter( this Season _this ) {
			return _this == Season.Winter;
		}
		public static bool isSummer( this Season _this ) {
			return _this == Season.Summer;
		}
		public static bool isSpring( this Season _this ) {
			return _this == Season.Spring;
		}
		public static bool hasFlag( this Season _this, SeasonMask _mask ) {
			return _mask.hasFlag( _this );
		}
		public static bool isUnknown( this Season _this ) {
			return _this == SeasonExt.Unknown;
		}
	}

	public static class SeasonExt {
		/// <summary>
		/// Cast from -1, so it is not one of the four seasons handled in associatedBranchId, and
		/// isUnknown compares against it.
		/// </summary>
		public const Season Unknown = (Season)(-1);

		/// <summary>
		/// Both arrays are built once. GetValues and GetNames order by underlying value, so the
		/// same index in each refers to the same season.
		/// </summary>
		static public readonly Season[] values = (Season[])System.Enum.GetValues( typeof( Season ) );
		static public readonly string[] names = System.Enum.GetNames( typeof( Season ) );

		public static BranchId associatedBranchId( this Season _this ) {
			switch ( _this ) {
				case Season.Autumn:
					return BranchId.B;
				case Season.Spring:
					return BranchId.C;
				case Season.Summer:
					return BranchId.D;
				case Season.Winter:
					return BranchId.A;
			}
			// Any other value, Unknown included, falls through to BranchId.E.
			return BranchId.E;
		}
	}
}
