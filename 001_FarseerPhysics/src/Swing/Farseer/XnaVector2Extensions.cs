/*
 * Converts an XNA Vector2 to a Unity Vector3, keeping X and Y and setting depth to _z, which
 * defaults to 0.
 */
using UnityEngine;

namespace Swing.Farseer
{
	public static class XnaVector2Extensions
	{
		public static Vector3 toVector3(this Microsoft.Xna.Framework.Vector2 _this, float _z = 0f)
		{
			return new Vector3(_this.X, _this.Y, _z);
		}
	}
}
