using UnityEngine;

namespace FarseerPhysics.Unity
{
    public static class Vector2Extensions
    {
        /// <summary>
        /// The z of _a × _b: positive when _b turns counter-clockwise from _a.
        /// </summary>
        public static float cross(this Vector2 _a, Vector2 _b)
        {
            return _a.x * _b.y - _a.y * _b.x;
        }
    }
}
