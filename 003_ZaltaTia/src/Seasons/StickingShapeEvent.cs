/*
 * Event data telling a sticking shape to be destroyed, explode with an impulse, or be hit.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
    public class StickingShapeEvent : EventData {
        public enum State { Destroy, ExplodeImpulse, Hit }
        public State state;
    }
}
