/*
 * On a physics body contact, asks the activator whether it accepts an anchor and, if it does,
 * sends an AnchorEvent carrying this transform and an impulse. The AnchorQuery goes to the
 * activator first, and its listeners can clear acceptAnchor to refuse. Only an accepted query
 * leads to an AnchorEvent, which goes out through eventSender.
 */
using UnityEngine;
using Swing;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using ZaltaTia.Seasons;

namespace ZaltaTia.Seasons {
    public class AnchorQuery : EventData {
        public bool acceptAnchor = true;
    }

    public class AnchorEvent : EventData {
        public Transform transform;
        public Vector2 impulseDirection;
        public float impulseSpeed;
    }
    
    public abstract class AnchorTrigger : BaseSensor {

        protected override CollisionGroup collisionGroup { get { return CollisionGroup.BODY; } }

        protected override bool onCollisionBegin(Fixture _fixtureA, Fixture _fixtureB, FarseerPhysics.Dynamics.Contacts.Contact _contact) {
            var activator = eventSender.getValidActivator(_fixtureB);
            if (activator) {
                var query = new AnchorQuery();
                activator.sendEvent(query);
                if (query.acceptAnchor) {
                    // The impulse direction is world up turned by the configured angle, and the
                    // speed comes from the public field.
                    var ev = new AnchorEvent {
                        sender = this,
                        transform = transform,
                        impulseDirection = (Vector2) Vector3.up.rotate(angle),
                        impulseSpeed = impulseSpeed,
                    };
                    eventSender.sendEvent(ev, gameObject, activator);
                }
            }
            // The base sensor runs and decides the return value whether or not an anchor was sent.
            return base.onCollisionBegin(_fixtureA, _fixtureB, _contact);
        }

        public float impulseSpeed = 20;
        public Angle angle;
        public EventSender eventSender;
    }
}
