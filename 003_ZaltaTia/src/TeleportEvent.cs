/*
 * Event payload with start and end positions and a time value.
 */
using ZaltaTia.Seasons;

namespace ZaltaTia
{
    public class TeleportEvent : EventData
    {
        public UnityEngine.Vector3 from;
        public UnityEngine.Vector3 to;
        public float time;
    }
}
