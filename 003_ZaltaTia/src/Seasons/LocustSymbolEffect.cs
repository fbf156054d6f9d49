/*
 * Base for effects that, once triggered, send every locust listed by the locust manager into a
 * symbol formation around the player. setOnEventDoneValue stores the pivot, scale and symbol used
 * by onEventDone; subclasses implement trigger and call onEventDone when their sequence ends.
 */
using UnityEngine;
using ZaltaTia;
using Swing.Geometry;

namespace ZaltaTia.Seasons {
	public abstract class LocustSymbolEffect : BaseMonoBehaviour {
		//////////////////////////
		// INSPEKTOR
		/////////////////////////


		//////////////////////////
		// LOGIC
		/////////////////////////


		private Vector2 pivot;
		private float scale;
		private LocustSymbolType symbolType;




		public void setOnEventDoneValue(Locust _locust, Vector2 _pivot, float _scale, LocustSymbolType _symbolType) {
			pivot = _pivot;
			scale = _scale;
			symbolType = _symbolType;
		}

		public void onEventDone() {
			var currentLocus = LocustManager.allLocusts;
			foreach(var locust in currentLocus) {
				// Example: pivot (2,0), scale 0.5 and a locust at (6,4) give offset (2,2).
				var dif = (locust.transform2D.position - pivot) * scale;
				locust.followPlayerInSymbolFormation (symbolType, dif);
			}
		}

		public abstract void trigger();

		//////////////////////////
		// UNITY MESSAGES
		/////////////////////////

	}
}
