namespace Swing.Editor
{
    /// <summary>
    /// Marks a component that only serves in the editor; it has no members.
    /// </summary>
    public interface IEditorOnly
    {
    }
}
