/*
 * Computes the 2D dot product of two vectors from their components.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public static class Vector2Extensions
	{
		public static float dot(Vector2 _a, Vector2 _b)
		{
			return _a.x * _b.x + _a.y * _b.y;
		}
	}
}
