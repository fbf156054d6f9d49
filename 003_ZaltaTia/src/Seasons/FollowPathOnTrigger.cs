/*
 * Starts linked objects along a CinematicPath. Each trigger event is turned into a FollowPathEvent
 * carrying this component's mode, path and start flag, and linkEventSender passes it to its links
 * and possibly to the activator. When the start flag is set, Start also places this object and the
 * link targets at the path's beginning.
 */
using UnityEngine;
using ZaltaTia;

namespace ZaltaTia.Seasons {
    public class FollowPathEvent : EventData {
        public enum Mode { MoveInFrontOfPlayer, GoToEnd }
        public bool initTargetOnPathBegin;
        public CinematicPath path;
        public Mode mode;
    }

    public abstract class FollowPathOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData> {
        public FollowPathEvent.Mode mode;
        public CinematicPath path;
        public bool initTargetOnPathBegin;
        [Flatten(false)]
        public LinkEventSender linkEventSender;
        
        /// <summary>
        /// Placement needs initTargetOnPathBegin, a path and at least one link; without a link,
        /// even this object stays put.
        /// </summary>
        protected override void Start() {
            base.dummy_Start();
            if (initTargetOnPathBegin && path != null && linkEventSender.links.Length > 0) {
                // Distance 0 along the path is its first point in world space.
                transform.position = path.getWorldPosAtDistance(0f);
                foreach (var link in linkEventSender.links) {
                    link.target.transform.position = path.getWorldPosAtDistance(0f);
                }
            }
        }
        
        /// <summary>
        /// Fields are read at event time, so receivers see the current inspector values.
        /// </summary>
        void IEventListener<TriggerData>.onEvent(TriggerData _data) {
            var ev = new FollowPathEvent();
            ev.mode = mode;
            ev.path = path;
            ev.initTargetOnPathBegin = initTargetOnPathBegin;
            linkEventSender.sendEvent(ev, _data.activator);
        }
    }
}
