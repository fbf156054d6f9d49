/*
 * Base for the cutscene fade items. On trigger it starts a UI fade in or out over the item's
 * Duration using the chosen fade type, then runs the subclass's loading-screen step. Subclasses
 * supply only the direction and that step.
 */
using UnityEngine;
using System;

using ZaltaTia.Seasons;

namespace CinemaDirector.Swing
{
	public abstract class BaseFade : CinemaGlobalAction
	{
		public enum Mode : int
		{
			In,
			Out
		}

		protected abstract Mode mode { get; }

		protected abstract void checkLoadingScreen();

		public UIFadeEffect.Type type = UIFadeEffect.Type.CircleInCircleOut;

		public override void SetDefaults ()
		{
			base.SetDefaults ();
			// New fade items default to a one-second fade.
			duration = 1;
		}
	
		void Awake() {}

		public override void Trigger()
		{

			switch (mode)
			{
			case Mode.In:
				{
					Manager.ui.fade.fadeIn(Duration, true, null, false, type);
					checkLoadingScreen();
				}
				break;
			case Mode.Out:
				{
					Manager.ui.fade.fadeOut(Duration, true, null, false, type);
					checkLoadingScreen();
				}
				break;
			}
		}

		/// <summary>
		/// End makes no call, so reaching the end of the item leaves the fade as Trigger started
		/// it.
		/// </summary>
		public override void End()
		{
		}
	}
}
