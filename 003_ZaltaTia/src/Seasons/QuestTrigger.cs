/*
 * Component base that marks questId complete in the save and then tints an optional debug sprite
 * with the quest's current state colour. Completion happens either when a TriggerData event
 * arrives or when scriptTrigger or CS_trigger is called. The state is read from GameSave.current
 * every time rather than cached, so the colour follows the save.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
	//------------------------------------------------------------------------

	public abstract class QuestTrigger : BaseMonoBehaviour, IEventListener<TriggerData> {

		public QuestId		questId;
		public SpriteRenderer	debugFeedback;

		public bool manualTriggerOnly = false;
		public bool increaseCountIfCompatible = false;

		//--------------------------------------------------------------------------------------------------

		protected override void Awake() {
			// Refreshing on Awake makes the sprite show the saved state before any trigger fires.
			base.dummy_Awake();
			updateState();
		}

		//--------------------------------------------------------------------------------------------------

		void IEventListener<TriggerData>.onEvent(TriggerData _data) {
			// Events are ignored when manualTriggerOnly is set. scriptTrigger still completes the
			// quest.
			if (this.manualTriggerOnly) { return; }
			QuestManager.setCompleted(this.questId);
			this.updateState();
		}

		//--------------------------------------------------------------------------------------------------

		public void scriptTrigger() {
			QuestManager.setCompleted(this.questId);
			this.updateState();
		}

		//--------------------------------------------------------------------------------------------------

		public QuestState currentQuestState {
			get {
				GameSave save = GameSave.current;
				// Without a loaded save the state is Error, which debugColor shows as magenta.
				if (save == null) { return QuestState.Error; }
				return save.getState(questId.quest, questId.branch, questId.stepIndex);
			}
		}

		//--------------------------------------------------------------------------------------------------

		private void updateState() {
			// The debug sprite is optional. Without it only the save is updated.
			if (!this.debugFeedback) { return; }
			this.debugFeedback.color = this.currentQuestState.debugColor();
		}

		//--------------------------------------------------------------------------------------------------

		public void CS_trigger() { scriptTrigger(); }

		//--------------------------------------------------------------------------------------------------
	}

	//------------------------------------------------------------------------
}
