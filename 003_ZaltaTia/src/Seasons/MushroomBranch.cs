/*
 * Hides its own GameObject when an AttachPointEvent reports it is below the attach distance and
 * shows it again when above. Any other state throws ArgumentOutOfRangeException.
 */
using Swing.Geometry;
using UnityEngine;
using System;


namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Mushroom branches show and hide themselves upon a linked AttachPoint's events
	/// </summary>
	[ExecuteInEditMode]
	public abstract class MushroomBranch : RibbonComponent, IEventListener<AttachPointEvent>
	{
		public MushroomBranch parent;

		void IEventListener<AttachPointEvent>.onEvent(AttachPointEvent _data)
		{
			switch (_data.state)
			{
				case AttachPointEvent.State.BelowAttachDistance:
					setActive(false);
					break;
				case AttachPointEvent.State.AboveAttachDistance:
					setActive(true);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void setActive(bool _active)
		{
			gameObject.SetActive(_active);
		}
	}
}
