/*
 * When a fixture starts touching this sensor, eventSender is asked for a valid activator behind
 * that fixture. If there is one, it is sent a WindStoneTravelEvent carrying this trigger's
 * entrance, branch and skip flag.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Sends WindStoneTravelEvent to a valid activator touching the entrance of a wind stone
    /// travel; the player takes it only while jumping.
    /// </summary>
    public abstract class WindStoneTravelTrigger : BaseSensor
    {
        protected override CollisionGroup collisionGroup { get { return CollisionGroup.Player; } }
        public WindStoneTravel entrance;
        public BranchId branchId;
        public bool skipEntrance;
        public EventSender eventSender;

        protected override bool onCollisionBegin(Fixture _fixtureA, Fixture _fixtureB, Contact _contact)
        {
            GameObject activator = eventSender.getValidActivator(_fixtureB);
            // Unity object truthiness: a missing or destroyed activator means no event is sent.
            if (activator)
            {
                var ev = new WindStoneTravelEvent
                {
                    sender = this,
                    entrance = entrance,
                    skipEntrance = skipEntrance,
                    branchId = branchId,
                };
                eventSender.sendEvent(ev, gameObject, activator);
            }
            // Returned either way, so sending the event leaves the base sensor's contact result
            // unchanged.
            return base.onCollisionBegin(_fixtureA, _fixtureB, _contact);
        }
    }
}
