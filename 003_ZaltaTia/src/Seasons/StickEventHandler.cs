/*
 * Relays every StickEvent received by this component to registered listeners, in registration
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons {
    public abstract class StickEventHandler : BaseMonoBehaviour, IEventListener<StickEvent> {
        /// <summary>
        /// A List allows duplicates, so a listener registered twice is called twice, and unregister
        /// removes only one entry.
        /// </summary>
        private readonly List<IStickEventListener> listeners = new List<IStickEventListener>();

        public void register(IStickEventListener _listener) {
            listeners.Add(_listener);
        }

        public void unregister(IStickEventListener _listener) {
            listeners.Remove(_listener);
        }

        /// <summary>
        /// Registering or unregistering from inside a listener would change the list during
        /// enumeration, which List&lt;T&gt; rejects with an exception.
        /// </summary>
        void IEventListener<StickEvent>.onEvent(StickEvent _event) {
            foreach (var listener in listeners) {
                listener.onEvent(_event);
            }
        }
    }
}
