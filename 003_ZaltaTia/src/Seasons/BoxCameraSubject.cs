using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// A fixed-size box around this transform that the owner registers with the camera manager,
    /// using inDuration and outDuration as the blend times.
    /// </summary>
    public abstract class BoxCameraSubject : BaseMonoBehaviour, ICameraSubject
    {
        public Vector2 size = new Vector2(16f, 9f);
        public float inDuration = 1f;
        public float outDuration = 1f;

        public Rect rect { get { return new Rect((Vector2)transform.position - size * 0.5f, size); } }
        public Vector3 position { get { return transform.position; } }
        public Vector2 position2D { get { return transform.position; } }
        public bool disableAutoRegister { get; set; }

        public virtual void onRegister()
        {
        }

        public virtual void onUnregister()
        {
            Manager.camera.RemoveSubjectFromList(this);
        }

        public virtual void onTeleport()
        {
        }
    }
}
