/*
 * Extension helpers for branches and regions: label tables built once from the enums, localized
 * region names, a lookup of the first unfinished nightmare branch, and mask tests. It also
 * converts region ids stored with the older enum layout into current RegionId values.
 */
using System;
using Swing;
using ZaltaTia;
using UnityEngine;
using Object=UnityEngine.Object;


namespace ZaltaTia.Seasons
{
	public static class WorldExt
	{
		#region old save data conversion
		//!!! DO NOT REMOVE NOR REORDER, THIS IS FOR BACKWARD COMPATIBALITY ON SAVE LOAD !!!
		
		enum OldRegionId //!!! DO NOT REMOVE NOR REORDER, THIS IS FOR BACKWARD COMPATIBALITY ON SAVE LOAD !!!
		{
			A1,
			A2,
			B1,
			B2,
			C1,
			C2,
			D1,
			D2,
			E0,
			E1,
			E2,
			E3
		}
		
		public static RegionId convertRegionId(RegionId _old)
		{
			// The stored integer is read in the old layout and then mapped by name, so an old
			// value keeps its meaning even where the current enum numbers it differently. The old
			// layout has no third region for A to D.
			var _id = (OldRegionId) _old;
			switch (_id)
			{
				case OldRegionId.A1:
					return RegionId.A1;
				case OldRegionId.A2:
					return RegionId.A2;
				case OldRegionId.B1:
					return RegionId.B1;
				case OldRegionId.B2:
					return RegionId.B2;
				case OldRegionId.C1:
					return RegionId.C1;
				case OldRegionId.C2:
					return RegionId.C2;
				case OldRegionId.D1:
					return RegionId.D1;
				case OldRegionId.D2:
					return RegionId.D2;
				case OldRegionId.E0:
					return RegionId.E0;
				case OldRegionId.E1:
					return RegionId.E1;
				case OldRegionId.E2:
					return RegionId.E2;
				case OldRegionId.E3:
					return RegionId.E3;
				default:
					// Any integer outside the twelve old values throws.
					throw new ArgumentOutOfRangeException();
			}
		}
		
		#endregion
		
		/// <summary>
		/// label and shortLabel index these arrays with the enum cast to int, so they rely on the
		/// enum values running 0, 1, 2 in declaration order.
		/// </summary>
		public static readonly BranchId[] branchIds = (BranchId[]) Enum.GetValues(typeof (BranchId));
		public static readonly string[] branchLabels = LabelAttribute.getEnumLabels(typeof (BranchId));

		public static readonly RegionId[] regionIds = (RegionId[]) typeof (RegionId).GetEnumValues();
		public static readonly string[] regionLabels = LabelAttribute.getEnumLabels(typeof (RegionId));

		public static readonly string[] regionShortLabels =
			regionLabels.convertAll(l => l.Substring(l.LastIndexOf('-') + 2));

		public static string label(this BranchId _branch)
		{
			return branchLabels[(int) _branch];
		}

		public static string label(this RegionId _region)
		{
			return regionLabels[(int) _region];
		}

		public static string shortLabel(this RegionId _region)
		{
			return regionShortLabels[(int) _region];
		}


		public static string localizedName(this RegionId _region)
		{
			// Uses Unity's object truth check and falls back to the short label when no data
			// manager is available.
			if (!Manager.data)
				return _region.shortLabel();

			var _database = Manager.data.languageDatabase;
			// Each known region returns the first line of its language entry. Regions without a
			// case, such as None, fall back to the short label.
			switch (_region)
			{
				case RegionId.E0:
					return _database.getEntry("region/roots").lines[0];
				case RegionId.E1:
					return _database.getEntry("region/sanctuary").lines[0];
				case RegionId.E2:
					return _database.getEntry("region/cocoon").lines[0];
				case RegionId.E3:
					return _database.getEntry("region/edge").lines[0];
				case RegionId.A1:
					return _database.getEntry("region/creek").lines[0];
				case RegionId.A2:
					return _database.getEntry("region/ancestors").lines[0];
				case RegionId.A3:
					return _database.getEntry("region/island").lines[0];
				case RegionId.B1:
					return _database.getEntry("region/puddle").lines[0];
				case RegionId.B2:
					return _database.getEntry("region/quagmire").lines[0];
				case RegionId.B3:
					return _database.getEntry("region/underground").lines[0];
				case RegionId.C1:
					return _database.getEntry("region/well").lines[0];
				case RegionId.C2:
					return _database.getEntry("region/cascades").lines[0];
				case RegionId.C3:
					return _database.getEntry("region/depths").lines[0];
				case RegionId.D1:
					return _database.getEntry("region/ranges").lines[0];
				case RegionId.D2:
					return _database.getEntry("region/foliage").lines[0];
				case RegionId.D3:
					return _database.getEntry("region/peak").lines[0];
				default:
					return _region.shortLabel();
			}
		}

		public static BranchId getBranchNightmareQuestUncompleted()
		{
			// Walks A to D in order and returns the first branch whose nightmare quest is
			// Uncompleted or Started. It reads GameSave.current and throws when none of the four
			// is in either state.
			for (var _i = BranchId.A; _i <= BranchId.D; ++_i)
			{
				var _state = GameSave.current.getState(Quest.BranchNightmare, _i);

				if (_state == QuestState.Uncompleted || _state == QuestState.Started)
					return _i;
			}

			throw new Exception("no nightmare branch uncompleted");
		}

		public static bool hasFlag(this BranchMask _this, BranchId _flag)
		{
			// Bit n of the mask stands for enum value n. For example, a flag with value 2 tests
			// bit 1 << 2 = 4.
			return ((int) _this).hasFlag(1 << (int) _flag);
		}

		public static bool hasFlag(this RegionMask _this, RegionId _flag)
		{
			return ((int) _this).hasFlag(1 << (int) _flag);
		}
	}

}
