/*
 * Identifies a quest, optionally narrowed to a branch and a step. A branch cast from -1 or a
 * stepIndex of -1 means that part is not specified.
 */
using System;
using UnityEngine;

//============================================================================ 

namespace ZaltaTia.Seasons {
	[Serializable]
	public struct QuestId {
		public Quest quest;
		public BranchId branch;
		public int stepIndex;

		public QuestId(Quest _quest) {
			this.quest = _quest;
			this.branch = (BranchId)(-1);
			this.stepIndex = -1;
		}
		public QuestId(Quest _quest, BranchId _branch) {
			this.quest = _quest;
			this.branch = _branch;
			this.stepIndex = -1;
		}
		public QuestId(Quest _quest, BranchId _branch, int _stepIndex) {
			this.quest = _quest;
			this.branch = _branch;
			this.stepIndex = _stepIndex;
		}
	}
}
