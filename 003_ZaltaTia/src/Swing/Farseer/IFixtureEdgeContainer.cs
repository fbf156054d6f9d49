namespace Swing.Farseer
{
    /// <summary>
    /// Marks a component whose fixture's edges belong to it, so edges can be traced back to it.
    /// </summary>
    public interface IFixtureEdgeContainer
    {
        bool isOpen(int _edgeIndex);
    }
}
