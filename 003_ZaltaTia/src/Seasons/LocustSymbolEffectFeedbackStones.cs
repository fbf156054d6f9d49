/*
 * Fires the switchOn trigger on an assigned animator and then releases the locusts right away,
 * without waiting for the animation.
 */
using UnityEngine;
using ZaltaTia;
using Swing.Geometry;



namespace ZaltaTia.Seasons {
	public abstract class LocustSymbolEffectFeedbackStones : LocustSymbolEffect {
		//////////////////////////
		// INSPEKTOR
		/////////////////////////
		public Animator feedbackToActivate; 

		/// <summary>
		/// Hashed once so SetTrigger does not hash the string on every call.
		/// </summary>
		public static readonly int switchOn = Animator.StringToHash("switchOn");
		
		//////////////////////////
		// LOGIC
		/////////////////////////
		
		public override void trigger(){
			feedbackToActivate.SetTrigger(switchOn);
			onEventDone();
		}
		
		//////////////////////////
		// UNITY MESSAGES
		/////////////////////////
		
	}
}
