/*
 * Shows a chain of heads in one of two modes. With allChainInARow, step 0 shows every head in
 * order, each after the previous show time plus timeBetweenEachEel. Otherwise each step number
 * shows the head at that index, through a queue that plays one head at a time. Instant replays
 * show nothing.
 */
using Swing;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{

public abstract class EelVortexSituation7 : EelVortexSituationBase
{
    //================================================
    public EelHead[] eelChain;
    public float timeBetweenEachEel = 0.2f;
    public bool allChainInARow;

    //========================================================
    private readonly Queue<EelHead> waitList = new Queue<EelHead>();
    /// <summary>
    /// True while a head is showing, so new requests are queued instead of overlapping.
    /// </summary>
    private bool waitListActive;

    //========================================================
    protected override bool onTriggerStep(int _triggerStep, bool _instant)
    {
        if (_instant)
        {
            return true;
        }
        else if (allChainInARow)
        {
            // In row mode only step 0 is accepted. Returning false keeps the stored step from
            // advancing.
            if (_triggerStep != 0)
            {
                return false;
            }

            StartCoroutine(allInARowSequence());
        }
        else if (_triggerStep < eelChain.Length)
        {
            playOne(eelChain[_triggerStep]);
        }

        return true;
    }

    protected override bool onTriggerResetToStep(int _triggerStep)
    {
        return false;
    }

    private IEnumerator allInARowSequence()
    {
        foreach (EelHead eel in eelChain)
        {
            float time = eel.show();
            // For example, a 1.5 s show with a 0.2 s gap starts the next head 1.7 s after this
            // one.
            yield return Wait.forSeconds(time + timeBetweenEachEel);
        }
    }

    private void playOne(EelHead _eel)
    {
        if (waitListActive)
        {
            // A head already waiting is not queued twice.
            if (!waitList.Contains(_eel))
            {
                waitList.Enqueue(_eel);
            }
            return;
        }

        StartCoroutine(playOneCoroutine(_eel));
    }

    private IEnumerator playOneCoroutine(EelHead _eel)
    {
        waitListActive = true;

        float time = _eel.show();
        yield return Wait.forSeconds(time + timeBetweenEachEel);

        waitListActive = false;
        if (waitList.Count > 0)
        {
            // Starts the next queued head only after this show and its gap have finished.
            playOne(waitList.Dequeue());
        }
    }
}

}
