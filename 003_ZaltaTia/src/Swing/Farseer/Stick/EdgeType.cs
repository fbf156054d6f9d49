using System;

namespace Swing.Farseer.Stick
{
    /// <summary>
    /// Edge classes by slope, combinable as a mask.
    /// </summary>
    [Flags]
    public enum EdgeType
    {
        Floor = 1,
        Wall = 2,
        Ceiling = 4,
        All = Floor | Wall | Ceiling
    }
}
