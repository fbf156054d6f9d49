/*
 * Pairs an enum of cutscene cursor move contexts with a flags mask whose bits come from those
 * context values.
 */
using System;

using UnityEngine;
using ZaltaTia;

namespace ZaltaTia.Seasons {
	public enum CutsceneCursorMoveContext {
		RestoreState			= 0,
		CancelCameraSubject		= 1,
		MoveFromExistingDistance,
		CancelPlayerInteraction,
	}
	//================================================================================
	// 
	[Flags]
	public enum CutsceneCursorMoveContextMask {
		/// <summary>
		/// Each bit is 1 shifted by its context value, giving 1, 2, 4 for the implicit 2, and 8, so
		/// masks stay in step with the contexts.
		/// </summary>
		RestoreState			= 1<<(int)CutsceneCursorMoveContext.RestoreState,
		CancelCameraSubject		= 1<<(int)CutsceneCursorMoveContext.CancelCameraSubject,
		MoveFromExistingDistance= 1<<(int)CutsceneCursorMoveContext.MoveFromExistingDistance,
		CancelPlayerInteraction = 1<<(int)CutsceneCursorMoveContext.CancelPlayerInteraction,
	}
}
