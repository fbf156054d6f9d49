/*
 * Forwards trigger events to whatever activated the trigger, as a ClimbRibbonEvent that carries
 * this component's ribbon spline.
 */
using Swing;
using Swing.Geometry;
using UnityEngine;
using UnityEngine.Events;

namespace ZaltaTia.Seasons
{
	public class ClimbRibbonEvent : EventData
	{
		public Spline spline;
	}
	
	public abstract class ClimbingRibbon : RibbonComponent, IEventListener<TriggerData>
	{
		/// <summary>
		/// Every trigger state is handled the same way, because TriggerData.state is not checked.
		/// </summary>
		void IEventListener<TriggerData>.onEvent( TriggerData _data ) {
			var eventData = new ClimbRibbonEvent {
				sender = this,
				spline = ribbon
			};
			_data.activator.sendEvent( eventData );
		}
	}
}
