using System.Collections.Generic;
using Swing.Farseer.Stick;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// The objects stuck on a collider, kept up to date from their stick events.
    /// </summary>
    public class ColliderUserList : List<GameObject>
    {
        public void registerUser(StickEvent _event)
        {
            GameObject user = ((Component)_event.sender).gameObject;
            if (_event.state == StickEvent.State.Enter)
            {
                if (!Contains(user))
                    Add(user);
            }
            else
            {
                Remove(user);
            }
        }

        public void sendEvent(BaseMonoBehaviour _sender, StuckOnPlatformEvent.State _state)
        {
            sendEvent(new StuckOnPlatformEvent { sender = _sender, state = _state });
        }

        public void sendEvent(BaseMonoBehaviour _sender, StickingShapeEvent.State _state)
        {
            sendEvent(new StickingShapeEvent { sender = _sender, state = _state });
        }

        /// <summary>
        /// Users may leave the list while they handle the event, so a copy is walked.
        /// </summary>
        private void sendEvent(EventData _event)
        {
            foreach (GameObject user in ToArray())
            {
                if (user)
                    user.sendEvent(_event);
            }
        }
    }
}
