using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Base payload for events. Here clear resets only sender.
    /// </summary>
    public abstract class EventData
    {
        public BaseMonoBehaviour sender;
        internal virtual void clear ()
        {
            sender = null;
        }
    }

    /// <summary>
    /// Sent to the player to move it to target; moveDoneCallback runs once that move is done.
    /// </summary>
    public class MoveToTargetEvent : EventData
    {
        public Transform target;
        public bool giveControlBackOnMoveDone;
        public LinkComponent linkComponentOnMoveDone;
        public System.Action moveDoneCallback;
        public MoveToTargetFacing moveToTargetFacing;
        public bool useAdaptativeRawInput;
        public float minRawInput;
        public float minRawInputDistance;
    }
}
