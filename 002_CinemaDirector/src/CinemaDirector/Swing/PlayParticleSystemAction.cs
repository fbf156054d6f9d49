/*
 * Actor action that starts the actor's ParticleSystem on trigger and stops it at the end. Stop and
 * ReverseTrigger stop it, and ReverseEnd starts it again.
 */
using UnityEngine;

namespace CinemaDirector.Swing
{
	[CutsceneItem("Particle System", "Play Particle", CutsceneItemGenre.ActorItem)]
	public class PlayParticleSystemAction : CinemaActorAction
	{
		/// <summary>
		/// Taken from the first actor that has one, then kept even when later calls pass another
		/// actor.
		/// </summary>
		ParticleSystem particleSystem;

		void cacheParticle(GameObject actor)
		{
			if (!particleSystem)
				particleSystem = actor.GetComponent <ParticleSystem>();
		}

		public override void Trigger(GameObject actor)
		{
			if (!actor) return;

			cacheParticle(actor);
			// Outside play mode, Simulate(0) is called instead of Play.
			if (Application.isPlaying)
			{
				particleSystem.Play();
			}
			else
			{
				particleSystem.Simulate(0);
			}
		}

		public override void End(GameObject actor)
		{
			if (!actor) return;

			cacheParticle(actor);
			particleSystem.Stop();
		}

		public override void Stop(GameObject actor)
		{
			End(actor);
		}

		public override void ReverseTrigger(GameObject Actor)
		{
			End(Actor);
		}

		public override void ReverseEnd(GameObject Actor)
		{
			Trigger(Actor);
		}
	}
}
