using UnityEngine;

namespace Swing.Farseer.Stick
{
    /// <summary>
    /// The edge of another fixture found at a corner, and its vertex there.
    /// </summary>
    public struct EdgeWeldResult
    {
        public ChainEdge edge;
        public Vector2 vertex;
    }
}
