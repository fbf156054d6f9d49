/*
 * Lets cutscene calls drive the assigned spirit. The calls toggle its subject, show it at its
 * current 2D position, switch it to idle or hidden, and take or release control of its AI. Each
 * method returns without doing anything outside play mode.
 */
using UnityEngine;
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public abstract class CutsceneSpiritHelper : BaseMonoBehaviour
	{
		public SpiritController spirit;

        public void activateSubject()
        {
            if (!Application.isPlaying)
                return;
            spirit.subjectEnabled(true);
        }

        public void deactivateSubject()
        {
            if (!Application.isPlaying)
                return;

            spirit.subjectEnabled(false);
        }

        public void appear()
        {
            if (!Application.isPlaying)
                return;

            // The spirit appears where it already stands. The false flag here, against true in
            // appearCutscene, is the only difference between the two calls.
            spirit.appear(spirit.transform.position2d(), false);
        }

        public void appearCutscene()
        {
            if (!Application.isPlaying)
                return;

            spirit.appear(spirit.transform.position2d(), true);
        }

        public void idleState()
        {
            if (!Application.isPlaying)
                return;
			spirit.idleState();
        }

        public void hide()
        {
            if (!Application.isPlaying)
                return;
			spirit.hide();
        }

        public void beginControl()
        {
            if (!Application.isPlaying)
                return;
            // Control starts with the AI in Waiting mode, and endControl releases it.
            spirit.ai.beginControl(SpiritAi.Mode.Waiting);
        }

        public void endControl()
        {
            if (!Application.isPlaying)
                return;
            spirit.ai.endControl();
        }
    }
}
