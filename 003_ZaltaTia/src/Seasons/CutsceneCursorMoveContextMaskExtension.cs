/*
 * Checks whether a context mask has the bit at the context's enum position set.
 */
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
	using  Swing;

	public static class CutsceneCursorMoveContextMaskExtension
	{
		public static bool hasFlag(this CutsceneCursorMoveContextMask _this, CutsceneCursorMoveContext _flag)
		{
			return BitMaskUtility.hasFlag((int)_this, 1<<(int)_flag);
		}
	}
}
