/*
 * Chains scene objects in sequence: start sends a DiscoverLink event to the next object, whose
 * onEvent stores the sender's GameObject as previousInSequence, giving each link a back-reference.
 */
using System;
using ZaltaTia;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    [Serializable]
    public class PropagationLink
    {
        [SceneObject]
        public GameObject nextInSequence;

        public GameObject previousInSequence { get; set; }

        public void start(BaseMonoBehaviour _behaviour)
        {
            if (nextInSequence)
            {
                nextInSequence.sendEvent(new PropagationEvent { type = PropagationEvent.Type.DiscoverLink, sender = _behaviour }, false, false);
            }
        }

        public void onEvent(PropagationEvent _data)
        {
            if (_data.type == PropagationEvent.Type.DiscoverLink)
            {
                // The sender must be a Component, or this cast throws InvalidCastException.
                previousInSequence = ((Component)_data.sender).gameObject;
            }
        }
    }
}
