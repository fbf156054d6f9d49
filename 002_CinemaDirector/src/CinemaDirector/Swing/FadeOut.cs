/*
 * Fade-to-black item: starts the shared fade with Mode.Out, then shows the loading screen only
 * when handleLoadingScreen is set.
 */
using UnityEngine;
using System;

using ZaltaTia.Seasons;
using ZaltaTia;

namespace CinemaDirector.Swing
{
	[CutsceneItem("Swing", "FadeOut (fade to black)", CutsceneItemGenre.GlobalItem)]
	public class FadeOut : BaseFade
	{
		protected override Mode mode
		{
			get { return Mode.Out; }
		}

		[Tooltip("if set to true, a fade to black will display the loading screen and the fade from black will hide it")]
		public bool handleLoadingScreen;

		[DependsOn("handleLoadingScreen")]
		public bool loadingScreenFaceRight = true;

		protected override void checkLoadingScreen()
		{
			// The second argument is true only when the fade type is CircleInCircleOut.
			if (handleLoadingScreen)
				Manager.ui.loadingScreen.show(loadingScreenFaceRight, type == UIFadeEffect.Type.CircleInCircleOut);
		}
	}
}
