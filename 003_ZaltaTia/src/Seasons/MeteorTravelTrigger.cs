/*
 * On a physics body contact, sends a MeteorTravelEvent naming this trigger's entrance through
 * eventSender. The activator is found with getValidActivator on the other fixture. Contacts that
 * yield none are ignored, and the base sensor still runs afterwards.
 */
using UnityEngine;
using ZaltaTia;

namespace ZaltaTia.Seasons {
    public class MeteorTravelEvent : EventData {
        public MeteorTravel entrance;
    }

    public abstract class MeteorTravelTrigger : BaseSensor {
        protected override CollisionGroup collisionGroup { get { return CollisionGroup.BODY; } }
        public MeteorTravel entrance;
        public EventSender eventSender;
        
        protected override bool onCollisionBegin(FarseerPhysics.Dynamics.Fixture _fixtureA, FarseerPhysics.Dynamics.Fixture _fixtureB, FarseerPhysics.Dynamics.Contacts.Contact _contact) {
            var activator = eventSender.getValidActivator(_fixtureB);
            if (activator) {
                sendEvent(activator);
            }
            return base.onCollisionBegin(_fixtureA, _fixtureB, _contact);
        }

        /// <summary>
        /// Both this GameObject and the activator are passed to eventSender with the event, which
        /// carries this trigger as sender and its entrance.
        /// </summary>
        private void sendEvent(GameObject _activator) {
            var ev = new MeteorTravelEvent {
                sender = this,
                entrance = this.entrance,
            };
            eventSender.sendEvent(ev, gameObject, _activator);
        }
    }
}
