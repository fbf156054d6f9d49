using UnityEngine;

namespace Swing.Farseer.Stick
{
    /// <summary>
    /// A grabbable ledge: the floor edge, the wall edge below it and the vertex between them.
    /// </summary>
    public struct GrabEdgeResult
    {
        public ChainEdge floor;
        public ChainEdge wall;
        public Vector2 vertex;
        public Vector2 upFloor;
        public Vector2 dirFloor;
    }
}
