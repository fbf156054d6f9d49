/*
 * Integer constants naming the left, right and middle mouse button indices.
 */
using UnityEngine;

namespace Swing
{
    public static class MouseButton
    {
        public const int Left = 0;
        public const int Right = 1;
        public const int Middle = 2;
    }
}
