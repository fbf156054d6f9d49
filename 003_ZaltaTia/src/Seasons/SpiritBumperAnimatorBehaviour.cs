/*
 * Links animator states back to their SpiritBumper. On state entry, the base behaviour finds and
 * caches the bumper on the animator's object or one of its ancestors. The proxy then forwards
 * enter and exit, tagged with its AnimatorState, to that bumper.
 */
using UnityEngine;

using ZaltaTia;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
public abstract class SpiritBumperAnimatorBehaviour : BaseStateMachineBehaviour
{
    protected SpiritBumper controller = null;

    #region Internal
    private void findController(Animator _animator)
    {
        // The lookup runs once; later entries reuse the cached bumper.
        if (controller) return;
        controller = _animator.getComponentInAncestorsOrSelf<SpiritBumper>();
    }
    public override void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
    {
        base.OnStateEnter(_animator, _stateInfo, _layerIndex);
        findController(_animator);
    }
    #endregion
}

public abstract class SpiritBumperAnimatorStateProxy : SpiritBumperAnimatorBehaviour
{
    public SpiritBumper.AnimatorState state;

    #region Internal
    public override void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
    {
        // The base call runs first, so controller is set before anything is forwarded.
        base.OnStateEnter(_animator, _stateInfo, _layerIndex);
        controller.onAnimatorStateEnter(this, _stateInfo, _layerIndex);
    }
    public override void OnStateExit(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
    {
        base.OnStateExit(_animator, _stateInfo, _layerIndex);
        controller.onAnimatorStateExit(this, _stateInfo, _layerIndex);
    }
    #endregion
}

} // namespace ZaltaTia.Seasons
