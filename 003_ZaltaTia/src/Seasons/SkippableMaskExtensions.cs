using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public static class SkippableMaskExtensions
    {
        /// <summary>
        /// The flag is a bit index, so flag 3 tests the bit value 8.
        /// </summary>
        public static bool hasFlag(this SkippableMask _this, SkipFlag _flag)
        {
            return BitMaskUtility.hasFlag((int)_this, (1 << (int)_flag));
        }
    }
}
