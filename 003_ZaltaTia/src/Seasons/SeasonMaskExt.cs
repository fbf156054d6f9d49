/*
 * Season mask constants, plus arrays from Enum.GetValues filled once when the type loads.
 */
using System;

namespace ZaltaTia.Seasons
{
    public static class SeasonMaskExt
    {
        /// <summary>
        /// All bits are set, including bits beyond the four seasons that make up allMask.
        /// </summary>
        public const SeasonMask all = (SeasonMask)(-1);

        public const SeasonMask allMask
          = SeasonMask.Spring | SeasonMask.Summer | SeasonMask.Autumn | SeasonMask.Winter;

        public static readonly Season[] seasonValues = (Season[])Enum.GetValues(typeof(Season));

        public static readonly SeasonMask[] seasonMaskValues = (SeasonMask[])Enum.GetValues(typeof(SeasonMask));
    }
}
