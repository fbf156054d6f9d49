/*
 * Receives a player animation event by method name and forwards its event type to the assigned
 * controller.
 */
namespace ZaltaTia.Seasons
{
    public abstract class PlayerAnimationEventBridge : BaseMonoBehaviour
    {
        public PlayerController controller;

        [UsedImplicitly]
        void ANIM_PlayerAnimationEvent(PlayerController.AnimationEventType _eventType)
        {
            controller.animationTriggerEvent(_eventType);
        }
    }
}
