/*
 * At the begin and end of each physics contact, the trigger resolves the other fixture to an
 * activator through EventSender.getValidActivator with its filter. If one is found, it sends a
 * TriggerData marked Enter or Exit to messageRoot. Only then does the base sensor handle the
 * contact.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Sends TriggerData to its messageRoot when a phantom whose owner passes the filter enters or
    /// leaves it.
    /// </summary>
    public abstract class Trigger : BaseSensor
    {
        public ActivatorFilter filter = ActivatorFilter.Player;

        protected override bool onCollisionBegin(Fixture _fixtureA, Fixture _fixtureB, Contact _contact)
        {
            sendTriggerEvent(TriggerData.State.Enter, _fixtureB);
            return base.onCollisionBegin(_fixtureA, _fixtureB, _contact);
        }

        protected override void onCollisionEnd(Fixture _fixtureA, Fixture _fixtureB, Contact _contact)
        {
            sendTriggerEvent(TriggerData.State.Exit, _fixtureB);
            base.onCollisionEnd(_fixtureA, _fixtureB, _contact);
        }

        private void sendTriggerEvent(TriggerData.State _state, Fixture _activatorFixture)
        {
            GameObject activator = EventSender.getValidActivator(_activatorFixture, filter);
            // A fixture whose activator fails the filter sends no event, but the base collision
            // handling still runs.
            if (!activator)
                return;

            TriggerData data = new TriggerData { sender = this, state = _state, activator = activator };
            messageRoot.sendEvent(data);
        }
    }
}
