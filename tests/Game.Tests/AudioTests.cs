/*
 * Checks how feedback audio is played through AudioSource components on the audio manager's
 * object. sound builds a feedback controller whose one conditional feedback has audio made of a
 * single node with one clip of a given type and length, and sourceOf finds the source whose clip
 * is that clip, or null. One test moves a point emitter near the camera and reads the soundscape's
 * volume; the other plays a one-shot sound through the global feedback player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    /// <summary>
    /// Tests in the xUnit collection named engine run one at a time, since they share the static
    /// state reached through Manager and GameTest.
    /// </summary>
    [Collection("engine")]
    public class AudioTests
    {
        // A feedback whose audio is one node of one clip.
        static FeedbackController sound(AudioNode.AudioNodeType _type, float _length)
        {
            var node = new AudioNode { type = _type, clips = new[] { new AudioClip { length = _length } } };
            var nodes = ScriptableObject.CreateInstance<AudioNodes>();
            nodes.nodes = new List<AudioNode> { node };
            var feedback = ScriptableObject.CreateInstance<FeedbackController>();
            feedback.feedbacks = new[] { new ZaltaTia.FeedbackController.ConditionalFeedback { feedbackData = new ZaltaTia.FeedbackData { audio = nodes }, progressEvaluator = new QuestProgressEvaluator() } };
            return feedback;
        }

        static AudioSource sourceOf(FeedbackController _feedback)
        {
            var clip = _feedback.feedbacks[0].feedbackData.audio.nodes[0].clips[0];
            // Array.Find gives null when no source has the clip, which lets the one-shot test tell
            // a removed source from a stopped one.
            return Array.Find(Manager.audio.GetComponents<AudioSource>(), s => s.clip == clip);
        }

        [Fact]
        public void aSoundscapeVolumeFollowsTheCameraDistanceToItsEmitter()
        {
            GameTest.start();
            var go = new GameObject("emitter");
            // The object stays inactive until its transform, shape and panner are set, so the
            // emitter is configured before it becomes active.
            go.SetActive(false);
            go.AddComponent<RectTransform>().position = Manager.camera.position + new Vector3(8.5f, 0f, 0f);
            var emitter = go.AddComponent<FeedbackShapeEmitter>();
            emitter.shape = FeedbackShapeEmitterData.Type.Point;
            emitter.audio.usePanner = false;
            go.SetActive(true);
            var feedback = sound(AudioNode.AudioNodeType.Loop, 1f);
            var soundscape = GameTest.add<Soundscape>("soundscape", null, ("feedbackController", feedback), ("shapeEmitter", emitter));

            // Half the emitter's 17 unit range away: half the volume.
            GameTest.frames(2);
            var source = sourceOf(feedback);
            Assert.True(source.isPlaying);
            Assert.Equal(0.5f, source.volume, 3);
            // The expected volumes fall linearly over the 17 unit range: 8.5 units gives 1 -
            // 8.5/17 = 0.5 and 4.25 units gives 1 - 4.25/17 = 0.75.
            emitter.transform.position = Manager.camera.position + new Vector3(4.25f, 0f, 0f);
            GameTest.frames(2);
            Assert.Equal(0.75f, source.volume, 3);

            // Switched off, the soundscape stops its sound at once.
            soundscape.enabled = false;
            GameTest.frames(1);
            Assert.False(source.isPlaying);
        }

        [Fact]
        public void aOneShotSoundFreesItsSlotAfterItsClip()
        {
            GameTest.start();
            var feedback = sound(AudioNode.AudioNodeType.Start, 0.1f);
            Manager.feedback.globalFeedbackPlayer.play(feedback);
            GameTest.frames(1);
            Assert.True(sourceOf(feedback).isPlaying);
            Assert.Equal(1f, sourceOf(feedback).volume, 3);
            // Ten frames are expected to outlast the 0.1 second clip, after which no source holds
            // that clip.
            GameTest.frames(10);
            Assert.Null(sourceOf(feedback));

            // A start node that has no clip to play does not hold back the loop that follows it.
            var withLoop = sound(AudioNode.AudioNodeType.Loop, 1f);
            // The clipless start node is added after the loop node in the list.
            withLoop.feedbacks[0].feedbackData.audio.nodes.Add(new AudioNode { type = AudioNode.AudioNodeType.Start, clips = new AudioClip[0] });
            Manager.feedback.globalFeedbackPlayer.play(withLoop);
            GameTest.frames(2);
            Assert.True(sourceOf(withLoop).isPlaying);
        }
    }
}
