/*
 * Plays a save notification animation, ignoring requests that arrive within notificationCooldown
 * seconds of real time after the last accepted one.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class UISaveNotification : BaseMonoBehaviour
    {
        public Animator animator;

        public  float   notificationCooldown = 2f;

        private static readonly int notifyTrigger = Animator.StringToHash("notify");

        float   lastDisplayTime;

        protected override void Awake()
        {
            base.Awake();

            animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        }

        public void     display(float _notificationDelay = 0f)
        {
            // lastDisplayTime starts at 0, so with the default 2-second cooldown any call in the
            // first two seconds after startup is dropped.
            if (lastDisplayTime + notificationCooldown > Time.realtimeSinceStartup)
                return;

            // Stamped when the request is accepted, not when a delayed animation plays.
            lastDisplayTime = Time.realtimeSinceStartup;

            if (_notificationDelay > 0f)
            {
                delayCall(Wait.forSeconds(_notificationDelay), triggerAnim);
                return;
            }

            triggerAnim();
        }

        void            triggerAnim()
        {
            animator.SetTrigger(notifyTrigger);
        }
    }
}
