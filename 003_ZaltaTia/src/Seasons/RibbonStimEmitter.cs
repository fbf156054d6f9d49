/*
 * Refits the inherited box around a spline. Each node is taken from the spline's space to world
 * space, then into this object's local space. The box becomes the rectangle spanning them.
 */
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Stim emitter whose box covers the nodes of a spline, refitted on each spline update.
    /// </summary>
    public abstract class RibbonStimEmitter : StimEmitter
    {
        public Spline spline;

        public void onSplineUpdate(SplineUpdateType _updateType)
        {
            // With no spline or no nodes, the box keeps its last center and size.
            if (!spline || spline.nodes == null || spline.nodes.Length == 0)
                return;

            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            foreach (var node in spline.nodes)
            {
                Vector2 pos = transform.InverseTransformPoint(spline.transform.TransformPoint(node.pos));
                min = Vector2.Min(min, pos);
                max = Vector2.Max(max, pos);
            }
            // Local nodes at (0,0) and (4,2) give center (2,1) and size (4,2).
            center = (min + max) * 0.5f;
            size = max - min;
        }
    }
}
