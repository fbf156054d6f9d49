/*
 * Bit helpers for SeasonMask, where bit n stands for the Season with value n; each one converts
 * the mask to int and hands it to BitMaskUtility or plain mask arithmetic.
 */
using Swing;
namespace ZaltaTia.Seasons
{
    public static class SeasonMaskExtensions
    {
        public static bool hasFlag(this SeasonMask _this, Season _flag)
        {
            // The season index is shifted into its bit, so the Season with value 2 tests mask bit
            // 4 (1 << 2).
            return BitMaskUtility.hasFlag((int)_this, 1 << (int)_flag);
        }

        public static bool hasAnyFlag(this SeasonMask _this)
        {
            return BitMaskUtility.hasAnyFlag((int)_this);
        }

        public static bool hasNone(this SeasonMask _this)
        {
            return _this == 0;
        }

        public static bool hasAll(this SeasonMask _this)
        {
            return BitMaskUtility.hasFlag((int)_this, (int)SeasonMaskExt.allMask);
        }

        public static SeasonMask setFlag(this SeasonMask _this, Season _flag)
        {
            return (SeasonMask)BitMaskUtility.setFlag((int)_this, 1 << (int)_flag);
        }

        public static SeasonMask resetFlag(this SeasonMask _this)
        {
            // The mask passed in is ignored and an empty one is returned.
            return 0;
        }

        public static SeasonMask toPositiveMask(this SeasonMask _this)
        {
            // Bits outside the four seasons are dropped, so all (-1) becomes allMask.
            return _this & SeasonMaskExt.allMask;
        }
    }
}
