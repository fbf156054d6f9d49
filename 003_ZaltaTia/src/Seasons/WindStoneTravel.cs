/*
 * Entrance or exit point of wind stone travel that enables its trigger and plays hub feedback when
 * shown, and turns both off when hidden. Triggers start disabled until show is called.
 */
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
	public abstract class WindStoneTravel :
		BaseMonoBehaviour
	{
		public enum Type
		{
			Entrance,
			Exit
		}
		public Type type;

		[Tooltip("force the facing hint. Only used for exit, but could be used on entrance if we want")]
		public bool facingRightHint;

		public FeedbackPlayer feedbackPlayer;
		public WindstoneFeedbackBank bank;

		public WindStoneTravelTrigger trigger;

		protected override void Awake()
		{
			base.Awake();
			// The trigger is off from Awake, so nothing can be entered before show.
			this.triggerEnable(false);
		}

		internal void show(bool _instant = false)
		{
			// Only an entrance enables its trigger; an exit plays feedback with its trigger left
			// off.
			this.triggerEnable(this.type == Type.Entrance);
			switch(this.type)
			{
			case Type.Entrance:
				// A completed nightmare branch for this trigger's branch selects the real-world
				// hub feedback instead of the nightmare one.
				bool isCompleted = GameSave.current.isCompleted(Quest.BranchNightmare, this.trigger.branchId);
				this.feedbackPlayer.play(isCompleted ? this.bank.entranceRealWorldHub : this.bank.entranceNightmareHub);
				break;
			case Type.Exit:
				this.feedbackPlayer.play(this.bank.exitNightmareHub);
				break;
			}
		}

		internal void hide(bool _instant = false)
		{
			this.triggerEnable(false);
			// _instant is passed on only here; show ignores it.
			this.feedbackPlayer.stopAll(_instant);
		}

		private void triggerEnable(bool _enable)
		{
            // A missing trigger is skipped, so feedback still plays without one.
            if (this.trigger)
                this.trigger.gameObject.SetActive(_enable);

		}
	}
}
