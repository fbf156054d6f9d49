using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// A box subject that registers itself while enabled, so the owner only switches it on and
    /// off or destroys it.
    /// </summary>
    public abstract class DetachableCameraSubject : BoxCameraSubject
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            if (!disableAutoRegister)
            {
                Manager.camera.register(this, true, inDuration);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Manager.camera.unregister(this, outDuration);
        }
    }
}
