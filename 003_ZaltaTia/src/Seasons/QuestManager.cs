/*
 * Records quest completion in the current GameSave and maps branches to seasons, altars and
 * regions. Every setCompleted overload forwards to the four-argument version. That version updates
 * the save, raises onQuestComplete when a quest first becomes complete, forces a write to storage
 * and re-checks achievements. Branches outside A to D are rejected by the mapping switches with
 * ArgumentOutOfRangeException.
 */
using System;
using UnityEngine;

//============================================================================ 

namespace ZaltaTia.Seasons {
	//------------------------------------------------------------------------

	public static class QuestManager {

		//------------------------------------------------------------------------

		public delegate void QuestComplete(Quest _quest, BranchId _branch);
		/// <summary>
		/// Raised only by setCompleted, and only when the quest was not completed before and is now
		/// being completed.
		/// </summary>
		public static QuestComplete onQuestComplete;

		//------------------------------------------------------------------------

		public static void setCompleted(QuestId _questId, bool _complete = true) {
			setCompleted(_questId.quest, _questId.branch, _questId.stepIndex, _complete);
		}

		//------------------------------------------------------------------------

		public static void setCompleted(Quest _quest, int _stepIndex = -1, bool _complete = true) {
			// A branch of -1 means the quest is not tied to a branch.
			setCompleted(_quest, (BranchId)(-1), _stepIndex, _complete);
		}
		public static void setCompleted(Quest _quest, BranchId _branch, int _stepIndex = -1, bool _complete = true) {
			// Any exception in this sequence is caught and ignored, including a null
			// GameSave.current, so the remaining steps are skipped without notice.
			try {
				GameSave save = GameSave.current;
				// The old state is read before writing, so the event fires only on the transition.
				// Completing an already completed quest, or clearing one, raises nothing.
				bool wasCompleted = save.isCompleted(_quest, _branch, _stepIndex);
				save.setCompleted(_quest, _branch, _stepIndex, _complete);
				if (!wasCompleted) {
					if (_complete && onQuestComplete != null) { onQuestComplete(_quest, _branch); }
				}
				// The save is forced to storage on every call, even when the state did not change.
				save.saveToStorage(_forceSave: true);
				save.checkAchievementProgress();
			}
			catch (Exception) { }
		}

		//------------------------------------------------------------------------

		public static Season branchToSeason(BranchId _branch) {
			// This is the inverse of seasonToBranch: A is Winter, B is Autumn, C is Spring and D
			// is Summer.
			switch (_branch) {
				case BranchId.A: return Season.Winter;
				case BranchId.B: return Season.Autumn;
				case BranchId.C: return Season.Spring;
				case BranchId.D: return Season.Summer;
				default: throw new ArgumentOutOfRangeException("_branch");
			}
		}

		//------------------------------------------------------------------------

		public static BranchId seasonToBranch(Season _season) {
			switch (_season) {
				case Season.Spring: return BranchId.C;
				case Season.Summer: return BranchId.D;
				case Season.Autumn: return BranchId.B;
				case Season.Winter: return BranchId.A;
				default: throw new ArgumentOutOfRangeException("_season");
			}
		}

		//------------------------------------------------------------------------

		public static BranchId getPreviousAltarBranch(BranchId _altarBranch) {
			// Returns the lowest branch other than the input whose BranchWind quest is completed.
			// If none is completed, it returns the lowest branch other than the input. Example:
			// for input B with only D completed it returns D, and with none completed it returns
			// A. Both loops visit every integer value from A to D.
			BranchId newAltar = _altarBranch;
			for (BranchId next = BranchId.A; next <= BranchId.D; ++next) {
				if (_altarBranch != next && GameSave.current.isCompleted(Quest.BranchWind, next)) {
					newAltar = next;
					break;
				}
			}
			if (newAltar == _altarBranch) {
				for (BranchId next = BranchId.A; next <= BranchId.D; ++next) {
					if (next != _altarBranch) {
						newAltar = next;
						break;
					}
				}
			}
			return newAltar;
		}

		//------------------------------------------------------------------------

		public static BranchId nightmareToAltar(BranchId _nightmareBranch) {
			// Example: a nightmare on branch C leads to the altar on branch A.
			switch (_nightmareBranch) {
				case BranchId.A: return BranchId.B;
				case BranchId.B: return BranchId.D;
				case BranchId.C: return BranchId.A;
				case BranchId.D: return BranchId.C;
				default: throw new ArgumentOutOfRangeException("_nightmareBranch");
			}
		}

		//------------------------------------------------------------------------

		public static BranchId altarToNightmare(BranchId _altarBranch) {
			// Returns the same branch for A to D. Any other value, including the -1 no-branch
			// marker, throws.
			switch (_altarBranch) {
				case BranchId.A: return BranchId.A;
				case BranchId.B: return BranchId.B;
				case BranchId.C: return BranchId.C;
				case BranchId.D: return BranchId.D;
				default: throw new ArgumentOutOfRangeException("_altarBranch");
			}
		}

		//------------------------------------------------------------------------

		public static RegionId altarRegion(BranchId _altarBranch) {
			// Each altar branch maps to the first region of the same letter.
			switch (_altarBranch) {
				case BranchId.A: return RegionId.A1;
				case BranchId.B: return RegionId.B1;
				case BranchId.C: return RegionId.C1;
				case BranchId.D: return RegionId.D1;
				default: throw new ArgumentOutOfRangeException("_altarBranch");
			}
		}

		//------------------------------------------------------------------------
	}

	//------------------------------------------------------------------------
}
