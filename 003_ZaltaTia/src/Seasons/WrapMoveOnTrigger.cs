using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Sends a WrapMoveEvent to each activator entering it: the activator then moves along dir at
    /// speed, wrapped inside rect.
    /// </summary>
    public abstract class WrapMoveOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
    {
        public RectTransform rect;
        public Vector2 dir = Vector2.right;
        public float speed = 1;

        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            if (_data.state != TriggerData.State.Enter)
                return;
            _data.activator.sendEvent(new WrapMoveEvent { sender = this, rect = rect, dir = dir, speed = speed });
        }
    }
}
