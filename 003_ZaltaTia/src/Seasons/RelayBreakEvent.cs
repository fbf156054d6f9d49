/*
 * Forwards each BreakEvent and BreakQuery it receives to every registered IBreakEventListener, in
 * registration order. Registering the same listener twice delivers each event to it twice.
 * Unregister removes one occurrence. Listeners must not register or unregister from inside
 * onEvent, because changing a List during foreach throws.
 */
using Swing;
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class RelayBreakEvent : BaseMonoBehaviour, IEventListener<BreakEvent>, IEventListener<BreakQuery>
    {
        public void register(IBreakEventListener _listener)
        {
            listeners.Add(_listener);
        }
        public void unregister(IBreakEventListener _listener)
        {
            listeners.Remove(_listener);
        }

        void IEventListener<BreakEvent>.onEvent(BreakEvent _data)
        {
            foreach (var target in listeners)
                target.onEvent(_data);
        }

        void IEventListener<BreakQuery>.onEvent(BreakQuery _data)
        {
            foreach (var target in listeners)
                target.onEvent(_data);
        }
        //--------------------------------------------------------------------------------------------------------------

        readonly List<IBreakEventListener> listeners = new List<IBreakEventListener>();
    }
}
