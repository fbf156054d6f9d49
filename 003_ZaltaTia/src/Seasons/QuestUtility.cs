/*
 * Extension helpers and cached arrays for quests. The arrays list the four branches and every
 * Quest value. The helpers tell whether a quest is tracked per branch or per step, and give the
 * colour used for each quest state in debug feedback.
 */
using System;
using Swing;
using UnityEngine;

//============================================================================ 

namespace ZaltaTia.Seasons {
	public static class QuestUtility {
		/// <summary>
		/// Lists only the real branches A to D, never the -1 no-branch marker.
		/// </summary>
		public static readonly BranchId[] branches = new BranchId[]{
			BranchId.A, BranchId.B, BranchId.C, BranchId.D
		};
		/// <summary>
		/// Filled once from the Quest enum when the class is first used.
		/// </summary>
		public static readonly Quest[] quests = (Quest[])Enum.GetValues(typeof(Quest));

		public static bool isBranchQuest(this Quest _quest) {
			switch (_quest) {
			case Quest.BranchGuardian:
			case Quest.BranchSeason:
			case Quest.BranchWind:
			case Quest.BranchNightmare:
			case Quest.BranchAltarActivated:
			case Quest.BranchCollectableFresco:
			case Quest.BranchCollectableDream:
			case Quest.BranchAltarRevealed:
			case Quest.BranchBearWindstoneDialog:
			case Quest.BranchNightmareReturnDone:
				return true;

			default: return false;
			}
		}
		/// <summary>
		/// There are no cases, so every quest returns false.
		/// </summary>
		public static bool isStepQuest(this Quest _quest) {
			switch (_quest) {
			default:
				return false;
			}
		}		
		

		/// <summary>
		/// Any state without a case throws ArgumentOutOfRangeException.
		/// </summary>
		public static Color debugColor(this QuestState _state) {
			switch (_state) {
				case QuestState.Unavailable:	return ColorExt.orange;
				case QuestState.Uncompleted:	return Color.yellow;
				case QuestState.Completed:		return Color.green;
				case QuestState.Error:			return Color.magenta;

				default: throw new ArgumentOutOfRangeException("_state");
			}
		}
	}
}
