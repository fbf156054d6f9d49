/*
 * Links a tail and a head on step 0. The tail shows first, and the head shows only once the tail's
 * front has entered an Exit vortex. Resets are always refused.
 */
using Swing;
using System.Collections;
using UnityEngine;

namespace ZaltaTia.Seasons
{

public abstract class EelVortexSituation3 : EelVortexSituationBase
{
    //================================================
    public EelHead eelHead;
    public EelTail eelTail;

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
            // An instant replay shows only the head, skipping the tail wait.
            eelHead.show(_instant);
        }
        else
        {
            eelTail.show();
            // Polls once per frame until an Exit vortex on the tail's path reports the front
            // inside it.
            while (!eelTail.hasHeadInsideExit())
            {
                yield return null;
            }

            eelHead.show();
        }
    }

}

}
