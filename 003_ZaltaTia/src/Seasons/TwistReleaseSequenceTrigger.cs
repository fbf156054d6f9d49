/*
 * Sensor that reacts when an activator touches it. It sends a TwistReleaseSequenceEvent carrying
 * its configured spline, releasable and sorting-order transforms, from its own GameObject to that
 * activator through eventSender.
 */
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class TwistReleaseSequenceTrigger : BaseSensor
    {
        public Spline spline;

        [Interface(typeof(ITwistReleasable))]
        public BaseMonoBehaviour m_releasable;

        public ITwistReleasable releasable
        {
            // Casts on each read: null stays null, and an assigned object that does not implement
            // ITwistReleasable throws here.
            get { return (ITwistReleasable)m_releasable; }
        }

        public Transform frontSortingOrder;
        public Transform backSortingOrder;

        public EventSender eventSender;

        protected override CollisionGroup collisionGroup
        {
            get { return CollisionGroup.Activator; }
        }

        protected override bool onCollisionBegin(FarseerPhysics.Dynamics.Fixture _fixtureA, FarseerPhysics.Dynamics.Fixture _fixtureB,
            FarseerPhysics.Dynamics.Contacts.Contact _contact)
        {
            // The Unity object check skips contacts where eventSender finds no valid activator.
            // The base handler runs either way, and its result is returned.
            GameObject activator = eventSender.getValidActivator(_fixtureB);
            if (activator)
            {
                sendEvent(activator);
            }
            return base.onCollisionBegin(_fixtureA, _fixtureB, _contact);
        }

        void sendEvent(GameObject _activator)
        {
            // A new event is built on every contact begin, so repeated touches send repeated
            // events.
            TwistReleaseSequenceEvent triggerData = new TwistReleaseSequenceEvent
            {
                sender = this,
                spline = spline,
                releasable = releasable,
                frontSortingOrder = frontSortingOrder,
                backSortingOrder = backSortingOrder,
            };

            eventSender.sendEvent(triggerData, gameObject, _activator);
        }
    }
}
