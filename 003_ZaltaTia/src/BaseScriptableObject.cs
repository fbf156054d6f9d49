using UnityEngine;

namespace ZaltaTia
{
    /// <summary>
    /// Base of the game's data assets. OnEnable is virtual so that derived assets override it and
    /// call through base; dummy_OnEnable is the base implementation.
    /// </summary>
    public abstract class BaseScriptableObject : ScriptableObject
    {
        protected virtual void OnEnable() { dummy_OnEnable(); }

        protected void dummy_OnEnable() { }
    }

    /// <summary>
    /// A data asset stored inside another asset.
    /// </summary>
    public abstract class BaseSubAsset : BaseScriptableObject
    {
    }

    /// <summary>
    /// Base of the game's animator state behaviours.
    /// </summary>
    public abstract class BaseStateMachineBehaviour : StateMachineBehaviour
    {
    }
}
