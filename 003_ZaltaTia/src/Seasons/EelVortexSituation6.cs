/*
 * Builds a full eel over step 0. The tail shows until its front reaches an Exit vortex. The body
 * then shows the same way, gets its collision enabled, and the head shows and starts its geyser.
 * Resets are always refused.
 */
using Swing;
using System.Collections;
using UnityEngine;

namespace ZaltaTia.Seasons
{

public abstract class EelVortexSituation6 : EelVortexSituationBase
{
    //================================================
    public EelTail eelTail;
    public EelHead eelBody;
    public EelHead eelHead;

    //========================================================
    protected override bool onTriggerStep(int _triggerStep, bool _instant)
    {
        switch (_triggerStep)
        {
            case 0:
                StartCoroutine(doSequence(_instant));
                break;
        }
        return true;
    }

    //========================================================
    protected override bool onTriggerResetToStep(int _triggerStep)
    {
        return false;
    }

    private IEnumerator doSequence(bool _instant)
    {
        // An instant replay sets every part in its final state at once, including body collision
        // and the geyser.
        if (_instant)
        {
            eelTail.show(_instant);
            eelBody.show(_instant);
            eelBody.activateCollision();
            eelHead.show(_instant);

            eelHead.startGeyser();
        }
        else
        {
            eelTail.show();
            // Each part waits for the previous one to reach an Exit vortex before the next part
            // shows.
            while (!eelTail.hasHeadInsideExit())
            {
                yield return null;
            }

            eelBody.show();
            while (!eelBody.hasHeadInsideExit())
            {
                yield return null;
            }

            // Collision is enabled only after the body is fully in place.
            eelBody.activateCollision();

            float showTime = eelHead.show();
            // Starts the geyser 0.1 s after the head's show time.
            yield return Wait.forSeconds(showTime + 0.1f);

            eelHead.startGeyser();
        }
    }
}

}
