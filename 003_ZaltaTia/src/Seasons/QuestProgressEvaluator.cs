/*
 * Wraps an optional QuestProgressSheet. The two properties agree when a sheet is assigned. Without
 * a sheet, matchesCurrentSave returns true and matchesCurrentSaveStrict returns false.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons {
	[Serializable]
	public class QuestProgressEvaluator {
		[Tooltip("If the player reaches this target progress, the value will be set.")]
		[Asset] public QuestProgressSheet targetProgress;

		//--------------------------------------------------------------------------------------------------

		public bool matchesCurrentSave {
			// Uses Unity's object truthiness, so an unassigned or destroyed sheet counts as
			// missing.
			get { return !this.targetProgress || this.targetProgress.matchesCurrentSave; }
		}

		//--------------------------------------------------------------------------------------------------

		public bool matchesCurrentSaveStrict {
			get { return this.targetProgress && this.targetProgress.matchesCurrentSave; }
		}

		//--------------------------------------------------------------------------------------------------
	}
}
