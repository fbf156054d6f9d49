/*
 * Runs a scripted eel sequence in three steps. Step 0 takes control of the player, shows the head,
 * turns the player left, hides the head and gives control back. Steps 1 and 2 each show one tail.
 * A reset to step 1 hides all three parts with animation.
 */
using Swing;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
public abstract class EelVortexSituation1 : EelVortexSituationBase
{
    public EelHead eelHead;
    public EelTail eelTail;
    public EelTail eelTail2;

    protected override bool onTriggerStep(int _triggerStep, bool _instant)
    {
        switch (_triggerStep)
        {
            case 0:
                StartCoroutine(doSequence0(_instant));
                break;

            case 1:
                eelTail.show(_instant);
                break;

            case 2:
                eelTail2.show(_instant);
                break;
        }

        // Always accepts, so every step in order advances the situation, including numbers with no
        // case.
        return true;
    }

    protected override bool onTriggerResetToStep(int _triggerStep)
    {
        switch (_triggerStep)
        {
            case 1:
                eelHead.hide(false);
                eelTail.hide(false);
                eelTail2.hide(false);
                break;

            default:
                // Any other reset step is rejected, which leaves the stored step unchanged.
                return false;
        }

        return true;
    }

    private IEnumerator doSequence0(bool _instant)
    {
        // When a saved game is replayed, step 0 only ensures the head is hidden, without taking
        // control of the player.
        if (_instant)
        {
            eelHead.hide(true);
        }
        else
        {
            PlayerController player = Manager.main.player;
            player.ai.beginControl(PlayerAI.Mode.ControlOnTrigger);

            float showTime = eelHead.show();

            // Waits exactly the travel time returned by show before turning the player.
            yield return Wait.forSeconds(showTime);

            player.turnLeftCommand();

            yield return Wait.forSeconds(1.0f);

            eelHead.hide();

            yield return Wait.forSeconds(1.0f);

            player.ai.giveControlBack();
        }
    }
}

}
