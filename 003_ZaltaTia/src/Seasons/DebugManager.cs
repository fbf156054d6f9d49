/*
 * Abstract base for editor-only managers; its initialization hook does nothing.
 */
using Swing.Editor;

namespace ZaltaTia.Seasons
{
    public abstract class DebugManager : BaseManager, IEditorOnly
    {
        protected override void initInternal()
        {
        }
    }
}
