/*
 * Actor action that maps timeline time onto the actor's CreditsScroller through runtimeCursor. The
 * cursor is 0 on trigger, time/Duration while playing and 1 at the end. Stop and ReverseTrigger
 * jump to the end state, and ReverseEnd jumps to the start.
 */
using UnityEngine;

namespace CinemaDirector.Swing
{
	[CutsceneItem("Swing", "Credits", CutsceneItemGenre.ActorItem)]
	public class PlayCreditsAction : CinemaActorAction
	{
		/// <summary>
		/// Looked up from the actor until one is found, then kept even when later calls pass
		/// another actor.
		/// </summary>
		CreditsScroller creditsScroller;

		void cacheActorComponent(GameObject actor)
		{
			if (!creditsScroller)
				creditsScroller = actor.GetComponent <CreditsScroller>();
		}

		void checkPopulated()
		{
			if (creditsScroller)
				creditsScroller.checkPopulated();
		}

		public override void Trigger(GameObject actor)
		{
			if (!actor) return;

			cacheActorComponent(actor);
			checkPopulated();

			if (creditsScroller)
				creditsScroller.runtimeCursor = 0;
		}

		public override void UpdateTime(GameObject actor, float time, float deltaTime)
		{
			if (!actor) return;

			cacheActorComponent(actor);
			checkPopulated();

			if (creditsScroller)
				creditsScroller.runtimeCursor = time / Duration;
		}

		public override void End(GameObject actor)
		{
			if (!actor) return;

			cacheActorComponent(actor);
			checkPopulated();
			
			if (creditsScroller)
				creditsScroller.runtimeCursor = 1;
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
