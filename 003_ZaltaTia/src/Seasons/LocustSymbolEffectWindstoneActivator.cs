/*
 * Runs a coroutine that puts the player AI in wait mode, plays the windstone feedback and fades to
 * black. It then plays the target activator's cutscene until it stops, fades back in, returns
 * control and releases the locusts.
 */
using UnityEngine;
using System.Collections;
using ZaltaTia;
using Swing.Geometry;
using System.Collections.Generic;

namespace ZaltaTia.Seasons {
	public abstract class LocustSymbolEffectWindstoneActivator : LocustSymbolEffect {
		//////////////////////////
		// INSPEKTOR
		/////////////////////////
		public LocustSymbolWindstoneActivator toActivate;

		
		//////////////////////////
		// LOGIC
		/////////////////////////
		
		public override void trigger() {
			StartCoroutine(showTravelRibbonSequence());
		}

		IEnumerator showTravelRibbonSequence(){


			#region prepare SFX
			var player = Manager.main.player;

			player.ai.beginControl(PlayerAI.Mode.Wait);
			Manager.feedback.globalFeedbackPlayer.play(Feedback.bank.windstone.symbolValidDone);
			#endregion

			var cutscene = toActivate.cutsceneactivation;

			#region Fade to black
			// Yielded, so the cutscene only starts once the fade out completes.
			yield return Manager.ui.fade.fadeOut (1.0f, manualSkip: true);
			#endregion

			#region prepare cutscene
			cutscene.play ();
			 
			// Polls one frame at a time until the cutscene reports it is no longer playing.
			while (cutscene.isPlaying) { 
				yield return Wait.forNextFrame;
			} 
			#endregion

			#region Fade out
			// Not yielded, so control returns and the locusts are released while the fade in is
			// still running.
			Manager.ui.fade.fadeIn (1.0f, manualSkip: true);
			#endregion
			
			player.ai.endControl();
			
			onEventDone();
		}
		//////////////////////////
		// UNITY MESSAGES
		/////////////////////////
		
	}
}
