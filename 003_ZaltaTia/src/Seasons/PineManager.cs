/*
 * Static list of the registered flying pines. register ignores duplicates, and unregistering a
 * pine that is not listed does nothing.
 */
using System.Collections.Generic;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// The flying pines currently enabled.
    /// </summary>
    public static class PineManager
    {
        public static readonly List<FlyingPine> pines = new List<FlyingPine>();

        public static void register(FlyingPine _pine)
        {
            if (!pines.Contains(_pine))
                pines.Add(_pine);
        }

        public static void unregister(FlyingPine _pine)
        {
            pines.Remove(_pine);
        }
    }
}
