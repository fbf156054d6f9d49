/*
 * Player state that plays the fox highlight feedback while active and stops it on exit. It blocks
 * the season selector and yapping.
 */
using Swing.Farseer;
using UnityEngine;

namespace ZaltaTia.Seasons {
	public abstract partial class PlayerController {
		[System.Serializable]
		protected class StatePossessionRitual : State {
			public override void onStateEnter() {
				base.onStateEnter();
				owner.feedbackPlayer.play(Feedback.bank.fox.highlight);
			}

			public override void onStateExit() {
				base.onStateExit();
				owner.feedbackPlayer.stop(Feedback.bank.fox.highlight);
			}

			public override bool canOpenSeasonSelector() => false;

			public override bool canYap() => false;
		}
	}
}
