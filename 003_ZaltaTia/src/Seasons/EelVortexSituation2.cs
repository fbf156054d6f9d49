/*
 * Plays a taunt on step 0. The taunt eel shows, pauses, then hides, and the escape eel appears
 * after the hide has finished plus 1.5 s. Resets are always refused.
 */
using Swing;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
public abstract class EelVortexSituation2 : EelVortexSituationBase
{
    public EelHead eelTaunt;
    public EelHead eelEscape;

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

    protected override bool onTriggerResetToStep(int _triggerStep)
    {
        return false;
    }

    private IEnumerator doSequence(bool _instant)
    {
        if (_instant)
        {
            // An instant replay only hides the taunt eel. The escape eel stays in the state
            // hideAll left it.
            eelTaunt.hide(_instant);
        }
        else
        {
            float showTime = eelTaunt.show();
            // Holds the shown pose 0.2 + 0.5 = 0.7 s after the show completes.
            yield return Wait.forSeconds(showTime + 0.2f);
            yield return Wait.forSeconds(0.5f);
            float hideTime = eelTaunt.hide();
            yield return Wait.forSeconds(hideTime + 1.5f);
            eelEscape.show();
        }
    }
}

}
