/*
 * Holds a shared default pixels-per-unit constant for sprites.
 */
using UnityEngine;

namespace Swing
{
	public static class SpriteUtility
	{
		public const int defaultPixelsPerUnit = 250;
	}
}
