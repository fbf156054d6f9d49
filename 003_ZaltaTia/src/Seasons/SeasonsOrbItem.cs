/*
 * An animated orb for one season. `tryShow` activates it only when its season is in the mask, then
 * plays the appear trigger and idle feedback. `selected` toggles the trail feedback and the
 * animator bool, and `hide` stops both feedbacks, plays disappear and clears selection. Disabling
 * the object clears all its feedbacks.
 */
using UnityEngine;
using ZaltaTia;
using Swing;

namespace ZaltaTia.Seasons
{
	public abstract class SeasonsOrbItem : BaseMonoBehaviour
	{
		public Season season;

		public static int appearHash = Animator.StringToHash("appear");
		public static int disappearHash = Animator.StringToHash("disappear");
		public static int selectedHash = Animator.StringToHash("selected");

		public FeedbackPlayer feedbackPlayer;
		public Animator animator;

		protected override void OnDisable()
		{
			base.OnDisable();
			feedbackPlayer.clear();
		}

		public void selected(bool _value)
		{
			if (_value)
			{
				startTrail();
			}
			else
			{
				stopTrail();
			}
			animator.SetBool(selectedHash, _value);
		}

		public void tryShow(SeasonMask _availableSeason)
		{
			var show = _availableSeason.hasFlag(season);
			if (!show)
			{
				// Deactivating returns early, so an unavailable season gets neither the appear
				// trigger nor idle feedback.
				gameObject.SetActive(false);
				return;
			}
			gameObject.SetActive(true);
			animator.SetTrigger(appearHash);
			startIdle();
		}

		public void hide()
		{
			stopIdle();
			stopTrail();
			animator.SetTrigger(disappearHash);
			animator.SetBool(selectedHash, false);
		}

		private void startIdle()
		{
			feedbackPlayer.play(Feedback.bank.seasonOrbSelector.idle(season));
		}

		private void stopIdle()
		{
			feedbackPlayer.stop(Feedback.bank.seasonOrbSelector.idle(season));
		}

		private void startTrail()
		{
			feedbackPlayer.play(Feedback.bank.seasonOrbSelector.trail(season));
		}

		private void stopTrail()
		{
			feedbackPlayer.stop(Feedback.bank.seasonOrbSelector.trail(season));
		}
	}
}
