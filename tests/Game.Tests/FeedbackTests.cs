/*
 * Runs two feedback paths through the live host loop after GameTest.start has set up the managers.
 * In the first, a feedback controller played on the global player drives the pad's motors for its
 * rumble's length and then lets them drop to zero. In the second, a yap-tagged carpet stim emitter
 * sends an Enter stim and then an Exit stim to a listener inside its area.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    [Collection("engine")]
    public class FeedbackTests
    {
        /// <summary>
        /// Keeps the state of each yap stim in arrival order, so the test can compare the whole
        /// sequence at once.
        /// </summary>
        class Receiver : MonoBehaviour, IEventListener<YapStim>
        {
            public readonly List<StimEventState> heard = new List<StimEventState>();
            public void onEvent(YapStim _stim) { heard.Add(_stim.state); }
        }

        [Fact]
        public void aRumbleFeedbackDrivesThePadMotorsThenStops()
        {
            GameTest.start();
            var pad = GameTest.pad();
            var rumble = ScriptableObject.CreateInstance<FeedbackRumble>();
            rumble.rumbleDuration = 0.5f;
            // Both curves are flat, so any sample taken during the rumble reads 1 on the left
            // motor and 0.5 on the right.
            rumble.leftRumble = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
            rumble.rightRumble = new AnimationCurve(new Keyframe(0, 0.5f), new Keyframe(1, 0.5f));
            var feedback = ScriptableObject.CreateInstance<FeedbackController>();
            feedback.feedbacks = new[] { new ZaltaTia.FeedbackController.ConditionalFeedback { feedbackData = new ZaltaTia.FeedbackData { rumble = rumble }, progressEvaluator = new QuestProgressEvaluator() } };

            Manager.feedback.globalFeedbackPlayer.play(feedback);
            // If a frame is 1/60 s, 10 frames is about 0.17 s, which is still inside the 0.5 s
            // rumble.
            GameTest.frames(10);
            Assert.Equal((1f, 0.5f), (pad.LeftMotor, pad.RightMotor));
            // 40 frames in total is about 0.67 s, past the rumble's end, so both motors are back
            // at zero.
            GameTest.frames(30);
            Assert.Equal((0f, 0f), (pad.LeftMotor, pad.RightMotor));
        }

        [Fact]
        public void aYapStimReachesTheReceiverItCovers()
        {
            GameTest.start();
            // The emitter below is given this same tag instance.
            Feedback.bank.tag.yap = ScriptableObject.CreateInstance<FeedbackTag>();
            var receiver = GameTest.add<Phantom>("receiver").gameObject.AddComponent<Receiver>();
            // A 4 by 4 area at the origin covers the receiver, which also sits at the origin.
            var emitter = GameTest.add<CarpetStimEmitter>("yap", null, ("tag", Feedback.bank.tag.yap), ("size", Vector2.one * 4));
            emitter.gameObject.AddComponent<FeedbackStimFactory>().stimEmitter = emitter;
            GameTest.frames(2);
            // The Enter stim comes while the frames run; disabling the emitter is what produces
            // the Exit.
            emitter.enabled = false;
            Assert.Equal(new[] { StimEventState.Enter, StimEventState.Exit }, receiver.heard);
        }
    }
}
