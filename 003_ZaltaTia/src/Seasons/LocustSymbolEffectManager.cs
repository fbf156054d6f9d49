/*
 * Triggers one configured symbol effect chosen by index; an index equal to or beyond the array
 * length does nothing.
 */
using UnityEngine;
using ZaltaTia;
using Swing.Geometry;



namespace ZaltaTia.Seasons {
	public abstract class LocustSymbolEffectManager : BaseMonoBehaviour {
		//////////////////////////
		// INSPEKTOR
		/////////////////////////
		public LocustSymbolEffect[] effects;
		
		//////////////////////////
		// LOGIC
		/////////////////////////

		public void trigger(int _ind){
			if (_ind < effects.Length){
				effects[_ind].trigger();
			}
		}

		
		//////////////////////////
		// UNITY MESSAGES
		/////////////////////////
		
	}
}
