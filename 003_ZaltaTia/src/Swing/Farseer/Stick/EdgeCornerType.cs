namespace Swing.Farseer.Stick
{
    /// <summary>
    /// The shape of the vertex between two edges, seen from the edge's normal side.
    /// </summary>
    public enum EdgeCornerType
    {
        Colinear,
        Bowl,
        Hill,
        EndOfChain
    }
}
