/*
 * Specializes the animator state-id proxy for the player's animator states.
 */
namespace ZaltaTia.Seasons
{
    public abstract class PlayerAnimatorStateProxy : BaseAnimatorStateIdProxy<PlayerController.AnimatorState, PlayerAnimatorStateProxy>
    {
    }
}
