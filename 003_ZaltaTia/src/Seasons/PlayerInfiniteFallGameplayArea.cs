using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// While the player is inside, it falls forever, wrapped inside wrapArea.
    /// </summary>
    public abstract class PlayerInfiniteFallGameplayArea : BaseMonoBehaviour, IEventListener<TriggerData>
    {
        public WrapMoveOnTrigger wrapArea;

        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            if (_data.state != TriggerData.State.Enter)
                return;
            PlayerController player = _data.activator.GetComponent<PlayerController>();
            if (player)
                player.infiniteFall(this);
        }
    }
}
