/*
 * Drives a crystal that lights up when the player comes close and yaps at it. Update runs a small
 * distance-based state machine, and a yap while near the player stores true in the persistent
 * archive and switches to Active. In Active, a fan-shaped light polygon grows into the carpet over
 * the light animation. The fan is rebuilt each frame from the angle and radius ranges, optionally
 * clipped by other carpets, and written as carpet nodes. Start restores the archived state
 * instantly, so a crystal already lit reappears lit without replaying the animation.
 */
using System;
using Microsoft.Xna.Framework;
using Swing.Geometry;
using System.Diagnostics;
using Vector3 = UnityEngine.Vector3;
using FarseerPhysics.Common.PolygonManipulation;
using FarseerPhysics.Common;
using UnityEngine;
using Swing;
using Vector2 = UnityEngine.Vector2;

namespace ZaltaTia.Seasons
{
    public abstract class CrystalCave : BaseMonoBehaviour, IEventListener<YapStim>, IArchiveClient
    {
        private enum State
        {
            /// <summary>
            /// Invalid is the default value of state, so the first goToState from Start is never
            /// skipped by the same-state check.
            /// </summary>
            Invalid,
            Inactive,
            NearPlayer,
            Active,
        }
        
        private readonly Archive archive = new Archive();
        
        /// <summary>
        /// The off distance is larger than the on distance, so a player standing at one edge does
        /// not flip between Inactive and NearPlayer every frame; with 1 and 1.2, the player must
        /// come within 1 and then leave past 1.2.
        /// </summary>
        public float hysteresisNearPlayerOn = 1f;
        public float hysteresisNearPlayerOff = 1.2f;
        /// <summary>
        /// The light radius is lerped between these bounds by the animation cursor: cursor 0 gives
        /// 2, cursor 0.5 gives 6, and cursor 1 gives 10.
        /// </summary>
        public FloatRange radiusRange = new FloatRange(2f, 10f);
        /// <summary>
        /// The fan spans from the min angle to the max angle; the defaults give a 160-degree
        /// aperture.
        /// </summary>
        public AngleRange angleRange = new AngleRange(Angle.fromDegrees(10f), Angle.fromDegrees(170f));
        public Vector2 lightPos;
        
        [Header("internal")]
        public Carpet carpet;
        private readonly Stopwatch watch = new Stopwatch();
        public CrystalFeedbackBank feedbackBank;
        public FeedbackPlayer feedbackPlayer;
        public Transform editorLightRoot;

        private State state;
        private float timeInState;

        public float lightAnimDuration = 2f;
        [CurveRangeAttribute(0,0,1,1)]
        public AnimationCurve lightAnimCurve = AnimationCurve.EaseInOut(0f,0f,1f,1f);
        [Serializable] public class AnimParams {
            public Animator animator;
            public void setTrigger(int _hash) {
                animator.SetTrigger(_hash);
            }
            public void playState(int _hash) {
                animator.Play(_hash);
            }
            public static readonly int activateTrigger = Animator.StringToHash("activate");
            public static readonly int activateInstantTrigger = Animator.StringToHash("activate instant");
            public static readonly int activateLightTrigger = Animator.StringToHash("activateLight");
            public static readonly int disactivateTrigger = Animator.StringToHash("disactivate");
            public static readonly int disactivateLightTrigger = Animator.StringToHash("disactivateLight");
        }
        public AnimParams animParams;

        /// <summary>
        /// Each arc segment covers about this angle, and computeLightCarpet derives the vertex
        /// count from it.
        /// </summary>
        [Range(1f, 180f)]
        public Angle tessellationAngle;
        public bool useSubstractCarpets;
        public Carpet[] substractCarpets;

        BaseArchive IArchiveClient.archive {
            get { return this.archive; }
        }
        
        /// <summary>
        /// Same-state requests return early, so triggers and feedback fire once per change;
        /// timeInState resets only on a real change, which restarts the light animation timing used
        /// by updateState.
        /// </summary>
        void goToState(State _state, bool _instant = false) {
            if(state == _state) return;
            state = _state;
            switch (state) {
                case State.Active:
                    if (!_instant) {
                        animParams.setTrigger(AnimParams.activateTrigger);
                        feedbackPlayer.play(feedbackBank.playerNear);
                        feedbackPlayer.play(feedbackBank.activeRevealLight);
                    } else {
                        animParams.setTrigger(AnimParams.activateInstantTrigger);
                        feedbackPlayer.play(feedbackBank.playerNear);
                        feedbackPlayer.play(feedbackBank.activeRevealLightInstant);
                    }
                    break;
                // Instant deactivation collapses the fan to the minimum radius at once instead of
                // animating.
                case State.Inactive:
                    if (_instant) {
                        computeLightCarpet(0f);
                        carpet.forceUpdate();
                    } else {
                        animParams.setTrigger(AnimParams.disactivateTrigger);
                    }
                    feedbackPlayer.stop(feedbackBank.playerNear, false);
                    feedbackPlayer.stop(feedbackBank.activeRevealLight, false);
                    break;
                case State.NearPlayer:
                    feedbackPlayer.play(feedbackBank.playerNear);
                    break;
            }
            timeInState = 0f;
        }

        void updateState(float _dt) {
            var playerPos = Manager.main.player.transform.position2d();
            switch (state) {
                case State.Inactive:
                    float playerDistance = Vector2.Distance(playerPos, transform.position2d());
                    if (playerDistance < hysteresisNearPlayerOn) {
                        goToState(State.NearPlayer);
                    }
                    break;
                case State.NearPlayer:
                    float playerDistance2 = Vector2.Distance(playerPos, transform.position2d());
                    if (playerDistance2 > hysteresisNearPlayerOff) {
                        goToState(State.Inactive);
                    }
                    break;
                case State.Active:
                    // The extra _dt lets one more frame run past the duration so the clamped
                    // cursor reaches exactly 1: with a duration of 2 and dt 0.02, a time of 2.01
                    // still passes and gives cursor 1.
                    if (timeInState <= lightAnimDuration + _dt) {
                        animateCarpetSize(false, Mathf.Clamp01(timeInState / lightAnimDuration));
                    }
                    break;
            }
            timeInState += _dt;
        }
        
        protected override void Start() {
            base.Start();
            editorLightRoot.gameObject.SetActive(false);
            State initState = State.Inactive;
            if (archive.hasPersistent) {
                initState = archive.persistent ? State.Active : State.Inactive;
            }
            goToState(initState, true);
        }
        
        protected override void Update() {
            base.Update();
            updateState(Time.deltaTime);
        }

        private int watchCount;
        public float avg;
        
        /// <summary>
        /// Builds the fan polygon for a cursor in 0..1 and writes it to the carpet nodes.
        /// watchCount counts calls, and avg is the total clipping time in milliseconds divided by
        /// that count.
        /// </summary>
        void computeLightCarpet(float _cursor) {
            watchCount++;
            Angle fullAperture = angleRange.max - angleRange.min;
            Angle apertureAngle = fullAperture.wrapped2Pi;
            // Example: a 160-degree aperture with a 10-degree tessellation gives 16 steps, so 17
            // arc points plus the apex make the 18 vertices reserved.
            int steps = Mathf.Abs(Mathf.RoundToInt((apertureAngle / tessellationAngle)));
            int vertexCount = steps + 2;
            float lightDistance = Mathf.Lerp(radiusRange.min, radiusRange.max, _cursor);
            Vertices lightVertices = new Vertices(vertexCount);
            // Walking i down from steps makes t go from 1 to 0, so the arc runs from the min angle
            // to the max angle before the apex at lightPos closes the fan.
            for (int i = steps; i >= 0; i--) {
                float t = i / (float) steps;
                var dir = (
                    angleRange.max-  
                    apertureAngle * t).toDirection();
                var longPt = dir * lightDistance + lightPos;
                lightVertices.Add(longPt);
                
            }
            lightVertices.Add(lightPos);

            if (useSubstractCarpets && substractCarpets.Length != 0) {
                // The fan and each subtracting carpet are mapped through their own transforms so
                // the clip happens in one shared space; the result is mapped back afterwards.
                CarpetGeometry.transform(transform, lightVertices);
                foreach (var substractCarpet in substractCarpets) {
                    var cavernPoly = 
                        CarpetGeometry.transform(
                            substractCarpet.transform, 
                            CarpetGeometry.getPolygon(substractCarpet));
                    watch.Start();
                    var diff = 
                        YuPengClipper.Difference(
                            lightVertices, cavernPoly, out var err);
                    watch.Stop();
                    // A difference that is empty or splits into several pieces is ignored, and the
                    // polygon from before this carpet is kept.
                    if (diff.Count == 1) {
                        lightVertices = diff[0];
                    }
                }

                CarpetGeometry.inverseTransform(transform, lightVertices);
            }

            var nodes = carpet.nodes;
            {
                int nodeCount = lightVertices.Count;
                ArrayExtensions.resizeNew(ref nodes, nodeCount);
                // Nodes are written in reverse vertex order, so the apex comes first, followed by
                // the arc from the max angle back to the min.
                for (int i = 0; i < nodeCount; i++) {
                    nodes[i].pos = lightVertices[(nodeCount - 1) - i];
                }

                carpet.nodes = nodes;
                carpet.computeTangents(false);
this.avg = (float)(watch.Elapsed.TotalMilliseconds / watchCount);
            }

        }
        
        void animateCarpetSize(bool _toMin, float _t) {
            // When shrinking, the time is mirrored: _t 0.25 evaluates the curve at 0.75.
            _t = _toMin ? (1 - _t) : _t;
            computeLightCarpet(lightAnimCurve.Evaluate(_t));
            carpet.forceUpdate();
        }

        void IEventListener<YapStim>.onEvent(YapStim _stim) {
            // Only the entering edge of a yap counts, only while near the player, and only once,
            // since the archive flag blocks later activations.
            if (_stim.state != StimEventState.Enter) {
                return;
            }
            if (state != State.NearPlayer) {
                return;
            }
            if (archive.persistent) {
                return;
            }
            // Stored before the state change so the lit state is kept in the archive, which Start
            // reads to restore it instantly.
            archive.persistent = true;
            goToState(State.Active);
        }
        
        private class Archive : PersistentArchive<bool>
        {
            
        }
        
        
    }
}
