/*
 * Fade-from-black item: starts the shared fade with Mode.In, then hides the loading screen.
 */
using UnityEngine;

using ZaltaTia.Seasons;

namespace CinemaDirector.Swing
{
	[CutsceneItem("Swing", "FadeIn (fade from black)", CutsceneItemGenre.GlobalItem)]
	public class FadeIn : BaseFade
	{
		protected override Mode mode
		{
			get { return Mode.In; }
		}

		protected override void checkLoadingScreen()
		{
			Manager.ui.loadingScreen.hide();
		}
	}
}
