using UnityEngine;
using Editor = Swing.Editor;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Class which render debug object
    /// </summary>
    public abstract class DebugRenderObject : BaseMonoBehaviour, Editor.IEditorOnly
    {
    }
}
