/*
 * Turns a trigger activation into an EelSituationStepEvent carrying the configured step and reset
 * flag, and sends it to the linked situation's game object.
 */
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{

public abstract class EelSituationStepOnTrigger : BaseMonoBehaviour
    , IEventListener<TriggerData>
{
    public EelVortexSituationBase situation;
    public bool isResetTrigger;
    public int step;
    
    public void onEvent(TriggerData _data)
    {
        EelSituationStepEvent evt = new EelSituationStepEvent();
        evt.step = step;
        evt.isReset = isResetTrigger;
        evt.sender = this;
        situation.gameObject.sendEvent(evt);
    }

}

}
