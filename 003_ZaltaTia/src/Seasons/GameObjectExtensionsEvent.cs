/*
 * Sends events to components using reflection. For each event type, a Dispatch pairs the closed
 * IEventListener<T> type with a delegate to the generic deliver method. Each Dispatch is built
 * once and cached. sendEvent collects the listener components into a pooled list, keeps those
 * matching the listener type, calls the delegate on each, and then returns the list to the pool.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public static class GameObjectExtensionsEvent
    {
        /// <summary>
        /// Keyed by the event's runtime type. It gains one entry per distinct type and is never
        /// cleared.
        /// </summary>
        private static readonly Dictionary<Type, Dispatch> dispatches = new Dictionary<Type, Dispatch>();
        /// <summary>
        /// A listener that sends another event pops a different list, so the list being iterated is
        /// not overwritten.
        /// </summary>
        private static readonly Stack<List<__IEventListenerInternal>> listPool = new Stack<List<__IEventListenerInternal>>();

        private sealed class Dispatch
        {
            public Type listenerType;
            public Action<object, EventData> deliver;
        }

        /// <summary>
        /// Delivers _event at once to every component of _target that listens to its type (or to one
        /// of its base types), in component order. With _includeChildren the children are reached
        /// too, the inactive ones only with _includeInactive. The event reaches _target's own
        /// components even when _target is inactive.
        /// </summary>
        public static void sendEvent(this GameObject _target, EventData _event, bool _includeChildren = false, bool _includeInactive = false)
        {
            Dispatch dispatch = getDispatch(_event.GetType());
            List<__IEventListenerInternal> listeners = listPool.Count > 0 ? listPool.Pop() : new List<__IEventListenerInternal>();
            try
            {
                if (_includeChildren)
                {
                    _target.GetComponentsInChildren(_includeInactive, listeners);
                }
                else
                {
                    _target.GetComponents(listeners);
                }
                foreach (__IEventListenerInternal listener in listeners)
                {
                    // IEventListener is contravariant in T, so a listener of a base event type
                    // also passes this test for derived events.
                    if (dispatch.listenerType.IsInstanceOfType(listener))
                    {
                        dispatch.deliver(listener, _event);
                    }
                }
            }
            finally
            {
                // This runs in finally, so the list is cleared and returned to the pool even when
                // a listener throws.
                listeners.Clear();
                listPool.Push(listeners);
            }
        }

        private static Dispatch getDispatch(Type _eventType)
        {
            Dispatch dispatch;
            if (!dispatches.TryGetValue(_eventType, out dispatch))
            {
                // Closes deliver<T> over the event type once. After that, calls go through the
                // typed delegate with no further reflection.
                MethodInfo method = typeof(GameObjectExtensionsEvent).GetMethod("deliver", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(_eventType);
                dispatch = new Dispatch
                {
                    listenerType = typeof(IEventListener<>).MakeGenericType(_eventType),
                    deliver = (Action<object, EventData>)method.CreateDelegate(typeof(Action<object, EventData>))
                };
                dispatches.Add(_eventType, dispatch);
            }
            return dispatch;
        }

        /// <summary>
        /// The cast goes through object because EventData cannot be cast straight to an
        /// unconstrained T.
        /// </summary>
        private static void deliver<T>(object _listener, EventData _event)
        {
            ((IEventListener<T>)_listener).onEvent((T)(object)_event);
        }
    }
}
