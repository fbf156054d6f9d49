using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Turns a yap into a trigger: the yap stim entering or leaving this object is sent on to its
    /// game object as TriggerData Enter or Exit, with the yapping object as activator.
    /// </summary>
    public abstract class YapTrigger : BaseMonoBehaviour, IEventListener<YapStim>
    {
        void IEventListener<YapStim>.onEvent(YapStim _stim)
        {
            var state = _stim.state == StimEventState.Enter ? TriggerData.State.Enter : TriggerData.State.Exit;
            GameObject activator = _stim.sender ? _stim.sender.gameObject : null;
            gameObject.sendEvent(new TriggerData { sender = this, state = state, activator = activator });
        }
    }
}
