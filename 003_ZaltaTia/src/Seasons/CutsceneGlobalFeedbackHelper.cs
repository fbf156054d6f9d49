/*
 * Plays or stops one FeedbackController through the global feedback player. This happens when
 * CS_playGlobalFeedback or CS_stopGlobalFeedback is called or, in AutoPlayStopOnEnableDisable
 * mode, automatically on enable and disable.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	//! Helper to help you configure a global-feedback during a cutscene.
	public abstract class CutsceneGlobalFeedbackHelper : BaseMonoBehaviour
	{
		public FeedbackController feedback;
		
		public Mode mode;
		public enum Mode
		{
			Event,
			AutoPlayStopOnEnableDisable
		}
		
		protected override void OnEnable()
		{
			base.dummy_OnEnable();
			
			if(mode == Mode.AutoPlayStopOnEnableDisable)
			{
				CS_playGlobalFeedback();
			}
		}
		
		protected override void OnDisable()
		{
			base.dummy_OnDisable();
			
			if(mode == Mode.AutoPlayStopOnEnableDisable)
			{
				// This pairs with the play in OnEnable, so toggling the component starts and stops
				// the feedback.
				CS_stopGlobalFeedback();
			}
		}
		
		public void CS_playGlobalFeedback()
		{
			Manager.feedback.globalFeedbackPlayer.play(feedback);
		}
		
		public void CS_stopGlobalFeedback()
		{
			Manager.feedback.globalFeedbackPlayer.stop(feedback, false);
		}
	}

}
