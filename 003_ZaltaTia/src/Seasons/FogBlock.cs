/*
 * Fog that blocks passage until wind hits it. A two-state machine starts in blocking, where
 * objects in the fog are told they are in it, particles show and the stim emitter is enabled. A
 * wind stim switches it to dissipated at the end of the frame. Dissipating writes the archive,
 * tells the objects they are out of fog, disables the emitter, and either hides the particles or
 * blows them away from the wind source. Start restores an archived dissipation instantly, with no
 * particle burst.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Swing.Geometry;
using UnityEngine;
using Swing;
using Debug = UnityEngine.Debug;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Sent to each listed object when the fog starts or stops blocking; inFog tells which.
    /// </summary>
    public class FogBlockEvent : EventData
    {
        public bool inFog;
    }
    
    public abstract class FogBlock : BaseMonoBehaviour, IEventListener<WindStim>, IArchiveClient
    {
        [Serializable]
        protected class StateMachine : BaseAIStateMachine<FogBlock, StateMachine,BaseState>
        {
            /// <summary>
            /// Both states are serialized on the machine and registered in init, so their inspector
            /// values are the ones that run.
            /// </summary>
            public StateBlocking blocking;
            public StateHeadingDissipated dissipated;
            
            public override void init(FogBlock _owner) {
                base.init(_owner);
                this.addState(blocking);
                this.addState(dissipated);
            }
            
            BaseState m_stateEndOfFrame;
            /// <summary>
            /// Defers the switch to the end of the current frame; setting the same pending state
            /// again starts no second coroutine.
            /// </summary>
            public BaseState currentAtEndOfFrame {
                set {
                    if(m_stateEndOfFrame == value) return;
                    m_stateEndOfFrame = value;
                    owner.StartCoroutine(stateEndOfFrameCoroutine());
                }
            }
            IEnumerator stateEndOfFrameCoroutine() {
                yield return Wait.forEndOfFrame;
                // The pending state is cleared after it is applied, so a later request for the
                // same state is not ignored.
                owner.states.current = m_stateEndOfFrame;
                m_stateEndOfFrame = null;
            }
        }

        protected abstract class BaseState : BaseAIState<FogBlock, StateMachine, BaseState>
        {
            
        }
        
        [Serializable]
        protected class StateBlocking : BaseState 
        {
            public override void onStateEnter() {
                base.onStateEnter();

                owner.notifyObjectsInFog(true);
                owner.spawnParticles();
                owner.enableBlocker(true);
                
                owner.feedbackPlayer.play(Feedback.bank.fogBlock.idle);
            }
        }
        
        [Serializable]
        protected class StateHeadingDissipated : BaseState 
        {
            public Param param;

            /// <summary>
            /// Filled by the wind event before the switch and read on enter; reset clears only
            /// instant, so fromPos keeps the last wind source.
            /// </summary>
            public struct Param
            {
                public bool instant;
                public Vector2 fromPos;
                public void reset() {
                    instant = false;
                }
            }
            /// <summary>
            /// Speed and lifetime ranges used by stopParticles when blowing particles away.
            /// </summary>
            public FloatRange velocityRange = new FloatRange(2f,3f);
            public FloatRange lifetimeRange = new FloatRange(.9f, 1.4f);
            
            public override void onStateEnter() {
                base.onStateEnter();
                
                owner.writeArchive();                
                owner.notifyObjectsInFog(false);
                
                // Instant removal is used when restoring from the archive; otherwise particles
                // scatter from the wind source.
                if (param.instant) {
                    owner.hideParticles();    
                } else {
                    owner.stopParticles(param.fromPos);
                }
                
                owner.enableBlocker(false);
                owner.feedbackPlayer.stop(Feedback.bank.fogBlock.idle);
            }
            
            public override void onStateExit() {
                base.onStateExit();
                // Clearing instant on exit keeps an archived restore from making a later
                // dissipation instant.
                param.reset();
            }
        }
        
        /*
         *      FOG BLOCK
         */

        public GameObject[] objectsInFog;
        public bool useParticlesSpawn;
        [SerializeField] StateMachine states;

        [Header("internal")]
        [SerializeField] private CarpetStimEmitter stim;
        [SerializeField] private SplineParticleSystem splineParticleSystem;
        public FeedbackPlayer feedbackPlayer;
        
        private class Archive : PersistentArchive<bool> {}
        private readonly Archive archive = new Archive();
        BaseArchive IArchiveClient.archive => archive;

        void writeArchive() {
            archive.persistent = states.current == this.states.dissipated;
        }

        /// <summary>
        /// With spawning off, the particle object is hidden rather than left as placed in the
        /// scene.
        /// </summary>
        void spawnParticles() {
            if (!useParticlesSpawn) {
                hideParticles();
                return;
            }
            showParticles();
        }
        void showParticles() {
            splineParticleSystem.particleSystem.gameObject.SetActive(true);
        }
        void hideParticles() {
            // Does nothing if the spline system or its particle system is missing, so OnDestroy
            // can call it without checks.
            if (!splineParticleSystem || !splineParticleSystem.particleSystem) {
                return;
            }
            splineParticleSystem.particleSystem.gameObject.SetActive(false);
        }

        void stopParticles(Vector2 _fromPos) {
            // Does nothing outside play mode or when spawning is off.
            if(!Application.isPlaying) return;
            if(!useParticlesSpawn) return;
            var ps = splineParticleSystem.particleSystem;
            var pos = (Vector3)_fromPos;
            var velocityRange = states.dissipated.velocityRange;
            var lifetimeRange = states.dissipated.lifetimeRange;
            
            // Emission stops first, so only particles already alive are redirected.
            ps.Stop();

            
            var particles = new ParticleSystem.Particle[ps.maxParticles];
            int count = ps.GetParticles(particles);
            // The wind source is brought into the particle system's local space to match the
            // particle positions.
            pos = ps.transform.InverseTransformPoint(pos);
            for (int i = 0; i < count; i++) {
                // Each particle flies straight away from the source at a random speed in
                // velocityRange: a particle at (1,0,0) with the source at the origin and speed 2.5
                // gets velocity (2.5,0,0). Its lifetime is raised to at least a random value in
                // lifetimeRange.
                particles[i].velocity = (particles[i].position - pos).normalized * velocityRange.random;
                particles[i].lifetime = Mathf.Max(particles[i].lifetime, lifetimeRange.random);
            }
            ps.SetParticles(particles, count);
            
        }
        void notifyObjectsInFog(bool _inFog) {
            // A null or empty list sends nothing, and missing or destroyed entries are skipped.
            if(objectsInFog.isNullOrEmpty()) return;
            var ev = new FogBlockEvent() {
                sender = this,
                inFog = _inFog
            };
            foreach (var go in objectsInFog) {
                if(!go) continue;
                go.sendEvent(ev);
            }
        }
        
        protected override void Start() {
            base.Start();
            this.initState();
        }
        protected override void OnDestroy() {
            base.OnDestroy();
            hideParticles();
        }
        protected override void Update() {
            base.Update();
            this.states.update(Time.deltaTime);
        }
        
        void initState() {
            // The machine is initialized before any state is set, since init registers both
            // states.
            this.states.init(this);
            if (this.archive.hasPersistent && this.archive.persistent) {
                // An archived dissipation skips the particle burst and hides the particles at
                // once.
                this.states.dissipated.param.instant = true;
                this.states.current = this.states.dissipated;
            } else {
                this.states.current = this.states.blocking;
            }
        }
        
        void enableBlocker(bool _enable) {
            if (stim) {
                stim.enabled = _enable;
            }
        }

        void IEventListener<WindStim>.onEvent(WindStim _data) {
            // Wind matters only while blocking; because the switch waits for the end of the frame,
            // several winds in one frame overwrite the parameters and the last source wins.
            if (this.states.current != this.states.blocking) {
                return;
            }
            this.states.dissipated.param.instant = false;
            this.states.dissipated.param.fromPos = (Vector2) _data.sender.transform.position;
            this.states.currentAtEndOfFrame = this.states.dissipated;
        }
    }
}
