/*
 * Base for spawned feedback prefabs, which keep their owner and controller. By default stop
 * destroys the whole game object, and the handle methods are empty hooks that subclasses override
 * to react to emitter shape, orientation, facing and speed.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// A special type of feedback, which are prefabs spawned and managed by FeedbackPlayerComponent
    /// </summary>
    public abstract class FeedbackPrefab : BaseMonoBehaviour
    {
        public BaseMonoBehaviour   owner { get; set; }
        public FeedbackController  feedbackController { get; set; }
        public void destroy()
        {
            // Copied into a local because BaseMonoBehaviour.destroy takes the object by ref.
            GameObject gameObject = this.gameObject;
            BaseMonoBehaviour.destroy(ref gameObject);
        }
        public virtual void stop()
        {
            destroy();
        }
        public virtual void handleShapeEmitter(IFeedbackShapeEmitter _shapeEmitter)
        {

        }
        public virtual void handleOrientation(Vector3 _up)
        {

        }

        public virtual void handleFacing(bool _facing)
        {

        }

        public virtual void handleSpeed(float _speed)
        {

        }
    }
}
