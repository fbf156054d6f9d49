/*
 * Forwards cutscene calls to the soundscape system. It either fires a soundscape id directly or
 * starts and stops one through the assigned feedback controller and the audio manager.
 */
using UnityEngine;
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public abstract class CutsceneSoundScapeHelper : BaseMonoBehaviour
	{
		public SoundscapeFadeTrigger.TriggerSoundscapeId soundscapeId;

		public FeedbackController feedbackController;
		[Tooltip("if set to true, the controller will ignore the play condition related to progresssheet, useful when all the cutscene are now validating their quest progress at the END instead of the begining for restore reason and that the controller was using a legacy progress.")]
		public bool ignoreControllerProgressCondition = true;

        public void triggerSoundscape()
        {
            SoundscapeFadeTrigger.onTriggerEvent(soundscapeId);
        }

        public void triggerSoundscapeWithController()
        {
            // The one-shot flag is set before the controller is handed to the audio manager, so
            // this trigger skips the controller's progress condition when the field is true.
            feedbackController.ignoreProgressConditionOnce = ignoreControllerProgressCondition;
            Manager.audio.CS_triggerSoundscapeWithController(feedbackController);

        }

        public void stopSoundscapeWithController()
        {
            Manager.audio.CS_stopSoundscapeWithController(feedbackController);
        }

        public void stopSoundscapePlayingMusic()
        {
			Manager.audio.stopBackgroundMusicPlay();
        }
	}
}
