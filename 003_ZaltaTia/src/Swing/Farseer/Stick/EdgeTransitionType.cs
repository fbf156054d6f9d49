namespace Swing.Farseer.Stick
{
    /// <summary>
    /// The crossings reported while moving along edges.
    /// </summary>
    public enum EdgeTransitionType
    {
        EndOfChain,
        Bowl,
        LinearToHill,
        HillToLinear
    }
}
