using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Class which render debug object
    /// </summary>
    public abstract class DebugRenderObject : BaseMonoBehaviour, Editor.IEditorOnly
    {
    }
}
