using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Moves the receiver along dir at speed, wrapping its position inside rect.
    /// </summary>
    public class WrapMoveEvent : EventData
    {
        public RectTransform rect;
        public Vector2 dir;
        public float speed;
    }
}
