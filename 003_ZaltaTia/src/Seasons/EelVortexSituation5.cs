/*
 * Runs a chain of tails on step 0. Each tail in tailChain is shown, waited on until it launches
 * the player, then hidden before the next one shows. Instant replays do nothing, so the tails stay
 * hidden.
 */
using Swing;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
public abstract class EelVortexSituation5 : EelVortexSituationBase
{
    public EelTail[] tailChain;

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

    protected override bool onTriggerResetToStep(int _triggerStep)
    {
        return false;
    }

    private IEnumerator doSequence(bool _instant)
    {
        if (!_instant)
        {
            int tailIndex = 0;
            EelTail tail = tailChain[tailIndex];

            while (tail)
            {
                tail.show();
                // Checks the launch frame once per frame, then hides this tail and moves on.
                while (!tail.expulseThisFrame())
                {
                    yield return null;
                }
                tail.hide();

                tailIndex++;
                // The loop ends past the last entry, or earlier at an entry that is null or
                // destroyed.
                tail = (tailIndex < tailChain.Length) ? tailChain[tailIndex] : null;
            }
        }
    }
}

}
