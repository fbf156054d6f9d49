/*
 * Shares one pool per event type and clears each item as it is released.
 */
namespace ZaltaTia.Seasons
{
    public sealed class EventPool<T> : SimplePool<T> where T : EventData, new()
    {
        public static readonly EventPool<T> shared = new EventPool<T>();

        protected override void onRelease(T _item)
        {
            _item.clear();
        }
    }
}
