/*
 * Sends stims in two ways. emitStim sweeps a shape through the Farseer world against the Body
 * collision group. It sends the stim once per distinct hit fixture, to a sensor's messageRoot or
 * else to the owning component's GameObject. sendStim asks every IStimFactory on the emitter's
 * messageRoot for a stim, stamps each non-null one with sender and state, and sends it to the
 * receiver's messageRoot. Each call borrows a context from a static stack indexed by a depth
 * counter. An event handler that emits or sends again therefore gets fresh buffers instead of
 * overwriting lists an outer call is still iterating.
 */
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public static class StimUtility
    {
        private class EmitContext
        {
            /// <summary>
            /// Reused between calls; emitStim clears both lists at the end so the next borrower
            /// starts empty.
            /// </summary>
            private readonly ShapeCastResultList results = new ShapeCastResultList();
            private readonly List<FarseerPhysics.Dynamics.Fixture> processedFixtures = new List<FarseerPhysics.Dynamics.Fixture>();

            public void emitStim(StimEvent _stim, StimParams _params)
            {
                ShapeCastParams rayCastParams;
                rayCastParams.startPos = _params.startPos;
                rayCastParams.endPos = _params.endPos;
                rayCastParams.depth = _params.depth;
                rayCastParams.shape = _params.shape;
                rayCastParams.collisionGroup = (CollisionGroupCategories)CollisionGroup.Body;
                rayCastParams.callback = null;
                rayCastParams.includeOverlappedShape = true;

                Swing.Farseer.PhysicsWorld.collision.shapeCastAll(ref rayCastParams, results);

                for (int i = 0; i < results.Count; i++)
                {
                    FarseerPhysics.Dynamics.Fixture f = results[i].fixture;

                    // A fixture can appear more than once in the cast results; this check limits
                    // it to one event. Two fixtures of the same owner still each send one.
                    if (processedFixtures.Contains(f))
                        continue;

                    processedFixtures.Add(f);

                    ISensor sensor = f.owner as ISensor;

                    // Owners that are not ISensor must be Components, or this cast throws.
                    GameObject ownerGo = sensor != null ? sensor.messageRoot : ((Component)f.owner).gameObject;
                    ownerGo.sendEvent(_stim);
                }

                results.Clear();
                processedFixtures.Clear();
            }
        }

        private class SendContext
        {
            public List<IStimFactory> factories = new List<IStimFactory>();
        }

        /// <summary>
        /// Four contexts are created up front; deeper nesting appends more, and those stay for
        /// later calls.
        /// </summary>
        private static readonly List<EmitContext> emitContextStack = new List<EmitContext>
        {
            new EmitContext(),
            new EmitContext(),
            new EmitContext(),
            new EmitContext()
        };

        /// <summary>
        /// -1 means no call is in progress. Each call increments it on entry and decrements it on
        /// exit, so it equals the nesting depth minus one.
        /// </summary>
        private static int emitContextIndex = -1;
        private static readonly List<SendContext> sendContextStack = new List<SendContext>
        {
            new SendContext(),
            new SendContext(),
            new SendContext(),
            new SendContext()
        };

        private static int sendContextIndex = -1;

        public static void emitStim(StimEvent _stim, StimParams _params)
        {
            emitContextIndex++;

            if (emitContextIndex >= emitContextStack.Count)
            {
                emitContextStack.Add(new EmitContext());
            }

            EmitContext emitContext = emitContextStack[emitContextIndex];
            emitContext.emitStim(_stim, _params);

            emitContextIndex--;
        }

        public static bool sendStim(ISensor _stimEmitter, ISensor _stimReceiver, StimEventState _state)
        {
            sendContextIndex++;

            if (sendContextIndex >= sendContextStack.Count)
            {
                sendContextStack.Add(new SendContext());
            }

            SendContext sendContext = sendContextStack[sendContextIndex];
            _stimEmitter.messageRoot.GetComponents<IStimFactory>(sendContext.factories);

            // The early return still decrements the index so the stack stays balanced.
            if (sendContext.factories.Count == 0)
            {
                sendContextIndex--;

                return false;
            }

            foreach (IStimFactory factory in sendContext.factories)
            {
                StimEvent stim = factory.createStim();

                // Factories may return null, as FeedbackStimFactory does for unknown tags.
                if (stim != null)
                {
                    // The emitter must be a BaseMonoBehaviour, or this cast throws.
                    stim.sender = (BaseMonoBehaviour)_stimEmitter;
                    stim.state = _state;

                    _stimReceiver.messageRoot.sendEvent(stim);
                }
            }

            sendContext.factories.Clear();

            sendContextIndex--;

            // True means at least one factory was found, even if none produced a stim.
            return true;
        }
    }
}
