using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// A rect in which the camera manager applies this zone's settings and adds its subjects
    /// while the main subject stands inside.
    /// </summary>
    public abstract class CameraZone : BaseMonoBehaviour
    {
        [Tooltip("The highest priority wins when zones overlap")]
        public int priority;
        [Tooltip("Added to the camera subjects while inside the zone")]
        public MonoBehaviour[] subjects = new MonoBehaviour[0];

        public bool overrideZoom;
        public float zoom = 15f;

        public bool overrideTransitionSpeed;
        public float transitionSpeed = 1f;

        public Vector2 centerOffset;
        public bool ignorePolylineConstraints;

        [Header("internal")]
        [Tooltip("The rect transform used to test if the main subject is inside")]
        public RectTransform rectTransform;

        protected override void OnEnable()
        {
            base.OnEnable();
            Manager.camera.register(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Manager.camera.unregister(this);
        }
    }
}
