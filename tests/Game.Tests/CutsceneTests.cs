/*
 * Tests cutscene playback. The first builds a cutscene by hand, with a track group under the
 * cutscene whose actor is a particle system and a play action under the group, and steps
 * EngineLoop directly; the others start the game with GameTest and step it frame by frame. They
 * check an action's time window, pausing, a sync point and holding skip on a cutscene found by its
 * identifier, and that a camera shake leaves no offset once it ends.
 */
using CinemaDirector;
using CinemaDirector.Swing;
using UnityEngine;
using ZaltaTia.Seasons;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class CutsceneTests
    {
        [Fact]
        public void particleActionPlaysOnItsActorFromItsFiretimeToItsEnd()
        {
            // Only the engine loop is reset here; no game is started, unlike the tests that call
            // GameTest.start.
            EngineLoop.Reset();
            ParticleSystem particles = new GameObject("actor").AddComponent<ParticleSystem>();
            Cutscene cutscene = new GameObject("cutscene").AddComponent<Cutscene>();
            ActorTrackGroup group = new GameObject("group").AddComponent<ActorTrackGroup>();
            group.transform.SetParent(cutscene.transform);
            // The action gets no actor of its own; the test expects it to play the group's actor.
            group.Actor = particles.transform;
            PlayParticleSystemAction action = new GameObject("play").AddComponent<PlayParticleSystemAction>();
            action.transform.SetParent(group.transform);
            action.Firetime = 0.5f;
            action.Duration = 1f;

            cutscene.Play();
            // The checks expect the 0.5 firetime to fall between 20 and 40 steps and its end at
            // 1.5, firetime plus duration, to come before 100 steps.
            EngineLoop.Run(20);
            Assert.False(particles.isPlaying);
            EngineLoop.Run(20);
            Assert.True(particles.isPlaying);
            EngineLoop.Run(60);
            Assert.False(particles.isPlaying);
        }

        // A cutscene found by its identifier plays through the manager; pause holds its timeline, a sync
        // point holds it while an inner cutscene plays, and holding skip runs it to its end.
        [Fact]
        public void identifiedCutscenePausesWaitsAtItsSyncPointAndIsSkippedByHoldingSkip()
        {
            GameTest.start();
            Cutscene inner = GameTest.add<Cutscene>("inner", null, ("Duration", 10f));
            Cutscene outer = GameTest.add<Cutscene>("outer", null, ("Duration", 2f));
            GameTest.add<PlaySeasonsCutscene>("play", outer.transform, ("cutscene", inner), ("skipPlay", new QuestProgressEvaluator()), ("firetime", 0.1f));
            // The sync point at 0.5 waits for cutscenes while the 10 second inner cutscene plays,
            // so the outer's time is expected to stay at exactly 0.5.
            GameTest.add<SynchronizationPoint>("sync", outer.transform, ("waitFor", new SynchronizationPoint.WaitFor { cutscenes = true }), ("firetime", 0.5f), ("duration", 0.1f));
            GameTest.add<CutsceneIdentifier>("id", null, ("m_cutscene", outer), ("id", CutsceneId.AltarSwamp));

            CutsceneManager.getCutscene(CutsceneId.AltarSwamp).play();
            GameTest.frames(3);
            Assert.True(Manager.cutscene.isPlayingCutscene);
            float time = outer.RunningTime;
            Manager.cutscene.pause();
            GameTest.frames(20);
            Assert.Equal(time, outer.RunningTime);
            Manager.cutscene.unpause();
            GameTest.frames(60);
            Assert.Equal(0.5f, outer.RunningTime);
            Assert.True(inner.isPlaying);

            InControl.InputDevice pad = GameTest.pad();
            pad.Action1.RawValue = 1f;
            GameTest.frames(10);
            Assert.True(Manager.cutscene.skipNotificationUI.root.activeSelf);
            // After Action1 has been held for 240 frames in all, the outer cutscene is expected to
            // have run to its 2 second end while the inner one keeps playing.
            GameTest.frames(230);
            pad.Action1.RawValue = 0f;
            Assert.False(outer.isPlaying);
            Assert.Equal(2f, outer.RunningTime);
            Assert.True(inner.isPlaying);
        }

        // A sequence that reaches its end stops its events: the camera shake it ran leaves no offset.
        [Fact]
        public void aSequenceWithACameraShakeLeavesNoShakeOffsetOnceItEnds()
        {
            GameTest.start();
            var sequence = GameTest.add<Flux.FSequence>("sequence", null, ("Length", 60));
            // The shake's endFrame equals the sequence's Length of 60, so both end together.
            var shake = GameTest.add<Flux.Swing.FluxCameraShakeEvent>("shake", sequence.transform, ("endFrame", 60));
            shake.amplitude = new Vector2(2f, 1f);

            sequence.play();
            GameTest.frames(30);
            Assert.NotEqual(Vector3.zero, Manager.camera.cutsceneShakeOffset);
            GameTest.frames(60);
            Assert.False(sequence.isPlaying);
            Assert.Equal(Vector3.zero, Manager.camera.cutsceneShakeOffset);

            // A shake that ends while its sequence plays on leaves no offset either.
            var longer = GameTest.add<Flux.FSequence>("longer", null, ("Length", 60));
            // This shake ends at frame 30 of 60, so 45 game frames later it has ended while the
            // sequence still plays.
            GameTest.add<Flux.Swing.FluxCameraShakeEvent>("short shake", longer.transform, ("endFrame", 30), ("amplitude", new Vector2(2f, 1f)));
            longer.play();
            GameTest.frames(15);
            Assert.NotEqual(Vector3.zero, Manager.camera.cutsceneShakeOffset);
            GameTest.frames(30);
            Assert.True(longer.isPlaying);
            Assert.Equal(Vector3.zero, Manager.camera.cutsceneShakeOffset);
        }
    }
}
