using CinemaDirector;
using CinemaDirector.Swing;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class CutsceneTests
    {
        [Fact]
        public void particleActionPlaysOnItsActorFromItsFiretimeToItsEnd()
        {
            EngineLoop.Reset();
            ParticleSystem particles = new GameObject("actor").AddComponent<ParticleSystem>();
            Cutscene cutscene = new GameObject("cutscene").AddComponent<Cutscene>();
            ActorTrackGroup group = new GameObject("group").AddComponent<ActorTrackGroup>();
            group.transform.SetParent(cutscene.transform);
            group.Actor = particles.transform;
            PlayParticleSystemAction action = new GameObject("play").AddComponent<PlayParticleSystemAction>();
            action.transform.SetParent(group.transform);
            action.Firetime = 0.5f;
            action.Duration = 1f;

            cutscene.Play();
            EngineLoop.Run(20);
            Assert.False(particles.isPlaying);
            EngineLoop.Run(20);
            Assert.True(particles.isPlaying);
            EngineLoop.Run(60);
            Assert.False(particles.isPlaying);
        }
    }
}
