using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Sends the stims of the IStimFactory components on its messageRoot to each phantom that
    /// enters it (Enter) or leaves it (Exit). A fullscreen emitter reaches every phantom.
    /// </summary>
    public abstract class StimEmitter : BaseSensor
    {
        public new FeedbackTag tag;
        public bool fullscreen;
        public BaseMonoBehaviour sender { get; set; }

        protected override CollisionGroup collisionGroup { get { return CollisionGroup.Stim; } }

        protected override bool overlaps(BaseSensor _other)
        {
            return fullscreen || base.overlaps(_other);
        }

        protected override bool onCollisionBegin(Fixture _fixtureA, Fixture _fixtureB, Contact _contact)
        {
            StimUtility.sendStim(this, (ISensor)_fixtureB.UserData, StimEventState.Enter);
            return base.onCollisionBegin(_fixtureA, _fixtureB, _contact);
        }

        protected override void onCollisionEnd(Fixture _fixtureA, Fixture _fixtureB, Contact _contact)
        {
            StimUtility.sendStim(this, (ISensor)_fixtureB.UserData, StimEventState.Exit);
            base.onCollisionEnd(_fixtureA, _fixtureB, _contact);
        }
    }
}
