using ZaltaTia.Seasons;

/// <summary>
/// Implemented by components that receive events of type T sent to their GameObject with
/// sendEvent. A listener of a base event type also receives the derived events.
/// </summary>
public interface IEventListener<in T> : __IEventListenerInternal
{
    void onEvent(T _event);
}

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Common to every IEventListener, so that sendEvent gathers the listeners of a GameObject in
    /// one pass whatever their event types.
    /// </summary>
    public interface __IEventListenerInternal
    {
    }
}
