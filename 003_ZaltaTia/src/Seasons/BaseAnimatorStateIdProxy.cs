/*
 * Extends BaseAnimatorStateProxy with a public struct-typed state value that listeners can read.
 */
namespace ZaltaTia.Seasons
{
    public abstract class BaseAnimatorStateIdProxy<TStateId, TSelf> : BaseAnimatorStateProxy<IAnimatorListener<TSelf>, TSelf>
        where TStateId : struct
        where TSelf : BaseAnimatorStateIdProxy<TStateId, TSelf>
    {
        public TStateId state;
    }
}
