/*
 * Moves a rock along a spline between two ends, distance 0 for Down and the path's total length
 * for Up, and saves its state and whether its first-descent sequence has played. Start restores
 * the saved state, or initialState, instantly. goToState sets the target distance, toggles the
 * invisible wall's collider and either snaps the rock into place or starts a seed animation.
 * Update then eases the rock toward the target each frame and starts and stops the sliding
 * animation and feedback. The first triggerDown runs a camera sequence that holds the player while
 * the rock slides, and later calls go straight to goToState.
 */
using System;
using System.Collections;
using Boomlagoon.Json;
using UnityEngine;
using Swing;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
    //----------------------------------------------------------------------------------------------------------------
    public abstract class LocustSlidingRock : BaseMonoBehaviour, IArchiveClient
    {
        public Spline path;
        public Spline invisibleWall;
        public float speed;
        public FeedbackPlayer feedbackPlayer;
        public BoxCameraSubject subject;
        public SpiritEaterCompost compost;

        public enum State
        {
            Invalid,
            Down,
            Up
        }
        public State initialState;
        /// <summary>
        /// Starts as Invalid, the enum default, so the first goToState always applies; an Invalid
        /// initialState with no save leaves the rock untouched.
        /// </summary>
        State state;
        /// <summary>
        /// Set once the first-descent sequence has started, so that sequence only ever runs once
        /// per save.
        /// </summary>
        bool cutsceneDone;

        /// <summary>
        /// Read by triggerDownSequence to know when the slide has ended; false from a state change
        /// until updateSliding or an instant jump sets it back.
        /// </summary>
        public bool isSlidingDone = true;
        //----------------------------------------------------------------------------------------------------------------
        private readonly Archive archive = new Archive();

        BaseArchive IArchiveClient.archive { get { return archive; } }
        //----------------------------------------------------------------------------------------------------------------

        internal struct PersistentData
        {
            public State state;
            public bool cutsceneDone;

            public JsonObject toJson()
            {
                JsonObject json = new JsonObject();
                // The __type tag is written with the data but is not read back by fromJson.
                json["__type"] = "LocustSlidingRock_PersistentData";
                json["state"] = (System.Enum)state;
                json["cutsceneDone"] = cutsceneDone;
                return json;
            }

            public void fromJson(JsonObject _json)
            {
                JsonValue value;
                // Missing keys leave the defaults, Invalid and false, which Start then treats as
                // having no saved state.
                if(_json.TryGetValue("state", out value))
                {
                    state = (State) (int) value;
                }
                if (_json.TryGetValue("cutsceneDone", out value))
                {
                    cutsceneDone = (bool)value;
                }
            }

            /// <summary>
            /// These conversions let the struct be assigned to and from a JsonValue directly
            /// through its toJson and fromJson.
            /// </summary>
            public static implicit operator JsonValue(PersistentData value) { return new JsonValue(value.toJson()); }
            public static implicit operator PersistentData(JsonValue value) { var result = new PersistentData(); result.fromJson(value.Object); return result; }
        }

        class Archive : PersistentArchive<PersistentData>
        {
        }
        /// <summary>
        /// Copies the live state and flag into the persistent record; called on each state change
        /// and when the sequence starts.
        /// </summary>
        void writeArchive()
        {
            archive.persistent.state = state;
            archive.persistent.cutsceneDone = cutsceneDone;
        }
        //----------------------------------------------------------------------------------------------------------------

        protected override void Start()
        {
            base.dummy_Start();


            // The flag is only restored when a persistent record exists; otherwise the sequence
            // has not played yet.
            cutsceneDone = archive.hasPersistent && archive.persistent.cutsceneDone;

            // A saved Invalid state is treated like no save and falls back to initialState; both
            // paths jump instantly, so no slide plays on load.
            if (archive.hasPersistent && archive.persistent.state != State.Invalid)
                goToState(archive.persistent.state, true);
            else
                goToState(initialState, true);
        }
        //----------------------------------------------------------------------------------------------------------------

        float distance;
        float targetDist;

        [Serializable]
        public class AnimParams
        {
            public enum AnimState
            {
                Idle,
                Sliding
            }
            public AnimState state;

            public Animator animator;
            public static readonly int idle = Animator.StringToHash("movement.idle");
            public static readonly int sliding = Animator.StringToHash("movement.sliding");

            public static readonly int seedAppear= Animator.StringToHash("seed.seed appear");
            public static readonly int seedDisappear = Animator.StringToHash("seed.seed disappear");
            public static readonly int seedIdleOn = Animator.StringToHash("seed.seed on idle");
            public static readonly int seedIdleOff = Animator.StringToHash("seed.seed off idle");
            
            public void setTrigger(int _hash)
            {
                animator.SetTrigger(_hash);
            }

            public void playState(int _hash)
            {
                animator.Play(_hash);
            }
        }
        public AnimParams animParams;
        void goToState(State _state, bool _instant = false)
        {
            if (_state == state)
                return;

            state = _state;

            // The archive is written before any movement, so a save taken mid-slide already holds
            // the new end state.
            writeArchive();

            isSlidingDone = false;

            switch (state)
            {
                case State.Down:
                    targetDist = 0;
                    // Down disables the invisible wall's collider and Up enables it.
                    invisibleWall.GetComponent<RibbonCollider>().enabled = false;

                    if (_instant)
                    {
                        distance = targetDist;
                        // The path's local point at the target distance is turned into a world
                        // point before the rock is placed, so distance and targetDist already
                        // match and updateSliding starts no slide.
                        transform.position2d(path.transform.TransformPoint(path.getPosAtDistance(targetDist)));

                        animParams.playState(AnimParams.seedIdleOn);
                        isSlidingDone = true;
                    }
                    else
                    {
                        //DOWN !!!!!!!!!!!!!!!!
                        animParams.playState(AnimParams.seedAppear);
                    }
                    break;

                case State.Up:
                    targetDist = path.totalLength;
                    invisibleWall.GetComponent<RibbonCollider>().enabled = true;

                    if (_instant)
                    {
                        distance = targetDist;
                        transform.position2d(path.transform.TransformPoint(path.getPosAtDistance(targetDist)));

                        animParams.playState(AnimParams.seedIdleOff);
                        isSlidingDone = true;
                    }
                    else
                    {
                        //UP !!!!!!!!!!!!!!!!
                        animParams.playState(AnimParams.seedDisappear);
                    }
                    break;
            }
        }

        //----------------------------------------------------------------------------------------------------------------
        protected override void Update()
        {
            base.dummy_Update();
            updateSliding();
        }

        void updateSliding()
        {
            // Movement stops within 0.01 of the target rather than exactly on it.
            var distDiff = targetDist - distance;
            if (Mathf.Abs(distDiff) >= 0.01f)
            {
                float fact = 1f;
                if (state == State.Down)
                {
                    // Down speeds up as it nears the end; e.g. with a path of length 10, a gap of
                    // 10 gives 1 - 0.9 = 0.1 and a gap of 1 gives 0.9.
                    fact = 1f - Mathf.Min(Mathf.Abs(distDiff)/path.totalLength, 0.9f); //Clamp to 0.1 to avoid locust stopping at the end (slow down at the end)
                }
                else
                {
                    // Up slows down as it nears the end; with length 10, a gap of 10 gives 1, and
                    // a gap of 0.5 gives max(0.05, 0.1) = 0.1.
                    fact = Mathf.Max(Mathf.Abs(distDiff) / path.totalLength, 0.1f); //idem
                }
                // The step is capped at the remaining gap so it never overshoots, and the sign of
                // the gap picks the direction.
                distance += Mathf.Sign(distDiff) * Mathf.Min(fact * speed * Time.deltaTime, Mathf.Abs(distDiff));
                transform.position2d(path.transform.TransformPoint(path.getPosAtDistance(distance)));

                // Only the first moving frame switches the animation and starts the feedback for
                // the current direction, plus the compost preview when one is assigned.
                if (animParams.state == AnimParams.AnimState.Idle)
                {
                    animParams.state = AnimParams.AnimState.Sliding;
                    animParams.playState(AnimParams.sliding);

                    feedbackPlayer.play(state == State.Down ? Feedback.bank.slidingRocks.slideDown : Feedback.bank.slidingRocks.slideUp);
                    if (compost)
                        compost.feedbackPlayer.play(compost.bank.willAppearPreview);
                }
            }
            else if (animParams.state == AnimParams.AnimState.Sliding)
            {
                //End Sliding, no more animation
                animParams.state = AnimParams.AnimState.Idle;
                animParams.playState(AnimParams.idle);

                // The stopped feedback is chosen from the current state, in the same way as at
                // start.
                feedbackPlayer.stop(state == State.Down ? Feedback.bank.slidingRocks.slideDown : Feedback.bank.slidingRocks.slideUp);
                if (compost)
                    compost.feedbackPlayer.stop(compost.bank.willAppearPreview);
                // This is the signal triggerDownSequence waits for.
                isSlidingDone = true;
            }
        }

        internal void triggerDown()
        {
            if (state == State.Down)
                return;

            // The first descent runs the camera sequence; later descents just slide.
            if (!cutsceneDone)
                StartCoroutine(triggerDownSequence());
            else
                goToState(State.Down);

        }

        IEnumerator triggerDownSequence()
        {
            isSlidingDone = false;
            // The flag is set and saved before any waiting, so a later triggerDown skips the
            // sequence.
            cutsceneDone = true;
            writeArchive();

            PlayerController player = Manager.main.player;
            // The player is held in wait mode until control is given back at the end of the
            // sequence.
            player.ai.beginControl(PlayerAI.Mode.Wait);

            subject.inDuration = 3f;
            // The camera subject's in-duration is set to 3 before it is registered, and the
            // following 3-second wait matches it.
            Manager.camera.register(subject, true, 3f);

            yield return Wait.forSeconds(3);

            goToState(State.Down);

            // The slide length depends on speed and path length, so the wait polls isSlidingDone
            // each frame instead of using a fixed delay.
            while (!isSlidingDone)
                yield return Wait.forNextFrame;

            Manager.camera.unregister(subject, 2);

            // One more second passes after the camera is released before the player can move
            // again.
            yield return Wait.forSeconds(1);

            player.ai.giveControlBack();

        }

        internal void triggerUp()
        {
            // Rising has no sequence and is ignored when already Up.
            goToState(State.Up);
        }
        //----------------------------------------------------------------------------------------------------------------
    }
}
