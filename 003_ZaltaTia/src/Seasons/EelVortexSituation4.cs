/*
 * On step 0, shows a head and then starts its geyser 0.1 s after the show finishes. An instant
 * replay does both at once. Resets are always refused.
 */
using Swing;
using System.Collections;
using UnityEngine;

namespace ZaltaTia.Seasons
{

public abstract class EelVortexSituation4 : EelVortexSituationBase
{
    //================================================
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

    //========================================================
    private IEnumerator doSequence(bool _instant)
    {
        if (_instant)
        {
            eelHead.show(_instant);
            // startGeyser creates at most one geyser, so replaying this step does not duplicate
            // it.
            eelHead.startGeyser();
        }
        else
        {
            float showTime = eelHead.show();
            yield return Wait.forSeconds(showTime + 0.1f);

            eelHead.startGeyser();
        }
    }

}

}
