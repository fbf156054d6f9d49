/*
 * Teleports an activator between two paired TeleportDebug objects. A trigger event checks that a
 * partner exists, that the cooldown has passed and that no teleport is running, then sends a
 * TeleportDebugQuery so the activator can accept. If it accepts, a coroutine fades out, loads the
 * partner's streaming dependency, waits for the fade, fades back in and sends a TeleportDebugEvent
 * with the partner's position. A static switch, enableTriggers, activates or deactivates every
 * registered instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// The activator's handlers set takeQuery to accept. If it is left false, no teleport starts.
    /// </summary>
    public class TeleportDebugQuery : EventData
    {
        public bool takeQuery;
    }

    public class TeleportDebugEvent : EventData
    {
        public Vector3 to;
    }

    public abstract class TeleportDebug : BaseMonoBehaviour, IEventListener<TriggerData>
    {
        #region data
        public float cooldown = 1.0f;
        public TeleportDebug other;

        [FlattenAttribute]
        public StreamingDependency dependency;

        private float lastCooldownTime = 0.0f;
        #endregion

        #region IEventListener<TriggerData>
        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            if (!other)
            {
                return;
            }

            // Example: with cooldown 1.0 and a last teleport at 10.4, a trigger at 11.2 is ignored
            // because only 0.8 seconds have passed.
            if (Time.time - this.lastCooldownTime < this.cooldown)
            {
                return;
            }

            if (this.isTeleporting)
            {
                return;
            }

            TeleportDebugQuery evt = new TeleportDebugQuery();
            evt.sender = this;
            _data.activator.sendEvent(evt, false, false);

            if (!evt.takeQuery)
            {
                return;
            }

            this.StartCoroutine(teleport(_data.activator));
        }

        private bool isTeleporting { get; set; }
        private IEnumerator teleport(GameObject _activator)
        {
            this.isTeleporting = true;
            Manager.ui.fade.fadeOut(1.0f);

            if (!other.dependency.isLoaded)
            {
                other.dependency.load();
                while (!other.dependency.isLoaded)
                {
                    yield return null;
                }
            }

            while (Manager.ui.fade.fadingOut)
            {
                yield return null;
            }

            Manager.ui.fade.fadeIn(1.0f);
            // Both ends get the same time stamp, so arriving inside the partner's trigger cannot
            // send the activator straight back within the cooldown.
            other.lastCooldownTime = this.lastCooldownTime = Time.time;
            TeleportDebugEvent evt = new TeleportDebugEvent();
            evt.sender = this;
            evt.to = other.transform.position;
            _activator.sendEvent(evt);

            this.isTeleporting = false;
        }
        #endregion

        #region triggers
        /// <summary>
        /// Setting the same value does nothing. A change activates or deactivates all instances
        /// registered in allInstances.
        /// </summary>
        public static bool enableTriggers
        {
            get { return s_enableTriggers; }
            set
            {
                if (s_enableTriggers == value)
                {
                    return;
                }
                s_enableTriggers = value;

                foreach (TeleportDebug instance in TeleportDebug.allInstances)
                {
                    instance.gameObject.SetActive(s_enableTriggers);
                }
            }
        }

        private static readonly List<TeleportDebug> allInstances = new List<TeleportDebug>();
        private static bool s_enableTriggers = false;
        #endregion

        #region unity
        /// <summary>
        /// Each instance registers itself before it may deactivate its own object, so a later
        /// enableTriggers change can still reach it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            allInstances.Add(this);
            if(!enableTriggers)
            {
                this.gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            allInstances.Remove(this);
        }
        #endregion
    }
}
