/*
 * Shortens a centipede's ribbon body in steps, one step for each crystal light shaft stimulus that
 * enters it. Each accepted stimulus starts a two-second coroutine that eases the ribbon's length
 * cursor toward the next retract distance. The state field lets only one step run at a time.
 * retractCount walks through body.retractDistances, and once every entry is used, further stimuli
 * are ignored.
 */
using UnityEngine;
using System;
using Swing;
using Swing.Geometry;
using System.Collections;   

namespace ZaltaTia.Seasons
{
    using Ribbon = Swing.Geometry.Ribbon;

    //----------------------------------------------------------------------------------------------------------------
    public abstract class Centipede : BaseMonoBehaviour, IEventListener<CrystalLightShaftStim>
    {
        public Body body;

        //----------------------------------------------------------------------------------------------------------------

        [Serializable]
        public struct Body
        {
            public Ribbon ribbon;
            public float[] retractDistances;
        }

        /// <summary>
        /// Number of finished retract steps; it is also the index into retractDistances for the
        /// next step.
        /// </summary>
        int retractCount;

        enum State
        {
            Idle,
            StepRetract,
            FullyRetracted
        }

        State state;
        //----------------------------------------------------------------------------------------------------------------

        void IEventListener<CrystalLightShaftStim>.onEvent(CrystalLightShaftStim _data)
        {
            // The stimulus is dropped once every distance is used, when it is not an Enter, or
            // while a step is still running.
            if (retractCount >= body.retractDistances.Length)
                return;

            if (_data.state != StimEventState.Enter)
                return;

            if (state != State.Idle)
                return;

            StartCoroutine(retract());
        }
        //----------------------------------------------------------------------------------------------------------------

        IEnumerator retract()
        {
            state = State.StepRetract;

            float totalLength = body.ribbon.totalLength;
            float cursorStart = body.ribbon.lengthCursor;
            // Each distance is measured from the full length, not from the previous step, and
            // turned into a 0..1 cursor; e.g. totalLength 10 and distance 3 give (10 - 3) / 10 =
            // 0.7.
            float cursorEnd = (totalLength - body.retractDistances[retractCount]) / totalLength;

            float timeRemaning= 2f;
            bool done = false;
            while (!done)
            {
                timeRemaning -= Time.deltaTime;
                if ( timeRemaning < 0 )
                {
                    // On the frame that overshoots, time is clamped to 0 so t is exactly 1 and the
                    // cursor lands on cursorEnd before the loop exits.
                    timeRemaning = 0 ;
                    done = true;
                }
                float t = 1 - timeRemaning / 2f;
                float tSmooth = t.smooth();
                body.ribbon.lengthCursor = Mathf.Lerp(cursorStart, cursorEnd, tSmooth);
                yield return null;
            }

            retractCount++;
            // After the last entry the centipede stays FullyRetracted; otherwise it goes back to
            // Idle and accepts the next stimulus.
            if ( retractCount == body.retractDistances.Length )
            {
                state = State.FullyRetracted;
            }
            else
            {
                state = State.Idle;
            }
        }

    }
}
