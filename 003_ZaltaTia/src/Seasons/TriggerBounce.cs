/*
 * A sensor that bounces whatever touches it. A physics contact only records the activator. On the
 * next Update the activator is asked, through a BounceQuery, whether it accepts a bounce. If it
 * accepts, a BounceEvent is sent with a launch point at the pad's top edge, the pad's up
 * direction, and the speed and gravity settings.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public class BounceQuery : EventData
    {
        /// <summary>
        /// Starts as true, so a bounce goes ahead unless a receiver clears the flag.
        /// </summary>
        public bool acceptBounce = true;
    }

    public class BounceEvent : EventData
    {
        public Vector2 position;
        public Vector2 impulseDirection;
        public float impulseSpeed;

        public bool useCustomGravityMultiplier;
        public float customGravityMultiplier;
        public PhysicsCurveContext curveType;
    }

    public abstract class BounceTrigger : BaseSensor
    {
        public float impulseSpeed = 20;

        public bool useCustomGravityMultiplier;
        [DependsOn("useCustomGravityMultiplier", DependsOnAttribute.Mode.Disable, false, false)]
        public float customGravityMultiplier = 3;
        public PhysicsCurveContext curveType;

        public EventSender eventSender;

        /// <summary>
        /// Set when contact begins and cleared in Update. If several contacts happen in one frame,
        /// only the last one is queried.
        /// </summary>
        private GameObject activator;

        /// <summary>
        /// Half the sensor's height in world units: the distance from the pad's origin to its
        /// top edge.
        /// </summary>
        public float getRadius()
        {
            return this.size.y * 0.5f * this.transform.lossyScale.y;
        }

        #region Engine.Events
        protected override bool onCollisionBegin(FarseerPhysics.Dynamics.Fixture _fixtureA, FarseerPhysics.Dynamics.Fixture _fixtureB, FarseerPhysics.Dynamics.Contacts.Contact _contact)
        {
            this.activator = this.eventSender.getValidActivator(_fixtureB);
            return base.onCollisionBegin(_fixtureA, _fixtureB, _contact);
        }

        protected override void Update()
        {
            base.dummy_Update();

            if (this.activator)
            {
                // The field is cleared before sending, so each recorded contact produces one
                // query.
                GameObject _activator = this.activator;
                this.activator = null;
                this.sendBounceQuery(_activator);
            }
        }
        #endregion

        private void sendBounceQuery(GameObject _activator)
        {
            var bounceQuery = new BounceQuery();
            _activator.sendEvent(bounceQuery, false, false);
            if (!bounceQuery.acceptBounce)
                return;
            var bounceEvent = new BounceEvent();
            bounceEvent.sender = this;

            Vector3 up = this.transform.up;
            // Example: with size.y 2 and lossyScale.y 1.5, the radius is 1.5, so the launch point
            // sits 1.5 units along the pad's up axis. The z component is dropped in the conversion
            // to Vector2.
            bounceEvent.position = (this.transform.position + up * this.getRadius());
            bounceEvent.impulseDirection = this.transform.up;
            bounceEvent.impulseSpeed = this.impulseSpeed;
            bounceEvent.useCustomGravityMultiplier = this.useCustomGravityMultiplier;
            bounceEvent.customGravityMultiplier = this.customGravityMultiplier;
            bounceEvent.curveType = this.curveType;
            this.eventSender.sendEvent(bounceEvent, this.gameObject, _activator);
        }

        protected override CollisionGroup collisionGroup { get { return CollisionGroup.Group2; } }
    }
}
