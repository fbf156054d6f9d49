using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Camera subject for the player built from two rects. A small rect trails the position, and
    /// any overshoot past its edges moves both rects at once. A big rect, framed by the camera,
    /// eases toward the position plus a look-ahead offset.
    /// </summary>
    public abstract class PlayerCameraSubject : BaseMonoBehaviour, ICameraSubject
    {
        #region Fields
        public Vector2 bigRectSize = Vector2.one * 5f;
        public Vector2 smallRectSize = Vector2.one;
        public float smallRectBottom = -1f;
        public float rectSpeed = 2f;
        public Transform positionAnchor;
        public Vector2 maxRectOffset;
        #endregion
        #region ICameraSubject 
        #region Properties 
        Rect ICameraSubject.rect { get { return rect; } }
        Vector3 ICameraSubject.position { get { return positionInternal; } }
        Vector2 ICameraSubject.position2D { get { return (Vector2)positionInternal; } }
        bool ICameraSubject.disableAutoRegister { get; set; }

        string ICameraSubject.name { get { return name; } }
        #endregion
        #region Methods 
        public void onRegister ()
        {
        }

        public void onUnregister ()
        {
            Manager.camera.RemoveSubjectFromList (this);
        }
        #endregion
        #endregion
        #region Private
        #region Other
        private IPlayerController controller;
        protected Rect rect;
        Rect smallRect = Rect.MinMaxRect (0f, 0f, 0f, 0f);
        bool doRectsUpdate = true;
        bool positionLocked = false;
        public enum LockMode { XY, X, Y }
        LockMode lockMode = LockMode.XY;
        Vector3 lockPosition;
        Vector2 bigRectOffset;
        #endregion
        #region Properties
        /// <summary>
        /// When locked in XY mode the stored lock point is returned. X or Y mode replaces only that
        /// axis, so the other axis still follows the anchor.
        /// </summary>
        Vector3 positionInternal
        {
            get
            {
                if (positionLocked)
                {
                    switch (lockMode)
                    {
                        case LockMode.X: { 
                                Vector3 pos = positionNotLocked;
                                pos.x = lockPosition.x;
                                return pos;
                            }
                        case LockMode.Y: { 
                                var pos = positionNotLocked;
                                pos.y = lockPosition.y;
                                return pos;
                            }
                        default : {
                                return lockPosition;
                            }
                    }
                }
                else
                {
                    return positionNotLocked;
                }
            }
        }
        Vector3 positionNotLocked
        {
            get
            {
                if (!positionAnchor)
                {
                    return transform.position;
                }
                else
                {
                    return positionAnchor.position;
                }
            }
        }
        #endregion
        #region Methods
        #region MonoBehaviour
        /// <summary>
        /// controller is fetched before setupRects, which reads controller.stick. An
        /// IPlayerController on this GameObject is therefore required.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            controller = GetComponent<IPlayerController>();
            setupRects();
            doRectsUpdate = true;
            Manager.camera.register(this);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            Manager.camera.unregister(this);
        }
        protected override void Update()
        {
            base.Update();
            if (doRectsUpdate)
            {
                updateRects ();
            }
        }
        #endregion
        /// <summary>
        /// Clears the look-ahead and recenters both rects, so the camera snaps to the new spot
        /// instead of easing across the distance.
        /// </summary>
        public void onTeleport()
        {
            bigRectOffset = Vector2.zero;
            setupRects ();
            Manager.camera.instantCameraToTarget();
        }
        void updateRects ()
        {
            // t is the share of the remaining gap covered this frame, clamped so a long frame
            // never overshoots. Example: rectSpeed 2 and a 0.02 s frame give t = 0.04.
            float t = Mathf.Clamp01 (Time.deltaTime * rectSpeed);
            Vector2 position = (Vector2)positionInternal;
            if (controller.stick)
            {
                // While a stick is present, the small rect's bottom sits smallRectBottom below the
                // position. Its height is 2 while sticked and smallRectSize.y otherwise.
                smallRect.height = controller.stick.isSticked ? 2 : smallRectSize.y;
                smallRect.center += (new Vector2 (position.x, position.y + smallRectBottom + smallRect.height * .5f) - smallRect.center) * t;
            }
            else
            {
                smallRect.center += (position - smallRect.center) * t;
            }

            // delta is how far the position lies outside the small rect, and zero inside it.
            // Example: rect x spans 0..1 and position.x is 1.5, so delta.x is 0.5.
            Vector2 delta = Vector2.zero;
            if (position.x < smallRect.min.x)
            {
                delta.x = position.x - smallRect.min.x;
            }
            else if (position.x > smallRect.max.x)
            {
                delta.x = position.x - smallRect.max.x;
            }
            if (position.y < smallRect.min.y)
            {
                delta.y = position.y - smallRect.min.y;
            }
            else if (position.y > smallRect.max.y)
            {
                delta.y = position.y - smallRect.max.y;
            }

            smallRect.center += delta + controller.fixtureDelta;

            // The horizontal look-ahead grows toward maxRectOffset.x on the facing side only while
            // the position pushes the small rect; otherwise it decays toward zero.
            if (Mathf.Abs (delta.x) > 0.01f)
            {
                bigRectOffset.x += ((controller.isFacingRight ? maxRectOffset.x : -maxRectOffset.x) - bigRectOffset.x) * t;
            }
            else
            {
                bigRectOffset.x -= bigRectOffset.x * t;
            }
             
            // The vertical look-ahead leads only above 2 units/s of vertical speed while the rect
            // is being pushed, pointing down when falling.
            if (Mathf.Abs (controller.actualVelocity.y) > 2f && Mathf.Abs (delta.y) > 0.01f)
            {
                bigRectOffset.y += ((controller.actualVelocity.y < 0 ? -maxRectOffset.y : maxRectOffset.y) - bigRectOffset.y) * t;
            }
            else
            {
                bigRectOffset.y -= bigRectOffset.y * t;
            }

            // The big rect eases toward its target, then takes the same delta and fixtureDelta
            // shift as the small rect, so edge pushes are not lagged.
            rect.center += (position + bigRectOffset - rect.center) * t;
            rect.center += delta + controller.fixtureDelta;
        }
        void setupRects ()
        {
            rect.size = bigRectSize;
            rect.center = (Vector2)(positionAnchor ? positionAnchor.position : transform.position);

            smallRect.size = smallRectSize;
            smallRect.center = controller.stick ? new Vector2 (rect.center.x, rect.center.y + smallRectBottom) : rect.center;
        }
        /// <summary>
        /// lockPosition is captured before positionLocked is set, so it holds the unlocked
        /// position. Unlocking leaves the old lockPosition in place.
        /// </summary>
        public void lockMove(bool _value, LockMode _mode = LockMode.XY)
        {
            if (_value)
            {
                lockPosition = positionInternal;
            }
            lockMode = _mode;
            positionLocked = _value;
        }
        /// <summary>
        /// Call after lockMove(true), since lockMove(true) overwrites lockPosition.
        /// </summary>
        public void lockAtPosition(Vector3 _position)
        {
            lockPosition = _position;
        }
        public void disableRectsUpdate()
        {
            doRectsUpdate = false;
        }
        public void enableRectsUpdate()
        {
            doRectsUpdate = true;
        }
        #endregion
        #endregion
    }
}
