/*
 * Serializable helper that fans one event out to a list of target GameObjects. When
 * notifyActivator is set and an activator is passed, the activator receives the event before any
 * link target.
 */
using System;
using UnityEngine;
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons {
    [Serializable]
    public class LinkEventSender {
        [Serializable]
        public struct Link {
            public GameObject target;
        }
        
        public bool notifyActivator = false;
        [Flatten(true)]
        public Link[] links;

        public void sendEvent<T>(T _eventData, GameObject _activator = null) where T : EventData {
            if (_activator && notifyActivator) {
                _activator.sendEvent(_eventData);
            }
            // Targets are visited in array order. An exception from one target is logged so the
            // rest still receive the event, but an exception from the activator is not caught.
            foreach (var link in links) {
                try {
                    link.target.sendEvent(_eventData);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }
}
