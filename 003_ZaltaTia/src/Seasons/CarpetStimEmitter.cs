/*
 * Fits the inherited center and size to the bounding box of the carpet's edge points, in this
 * object's space, before the base OnEnable uses them.
 */
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Stim emitter whose box covers a carpet's edges, fitted when it is enabled.
    /// </summary>
    public abstract class CarpetStimEmitter : StimEmitter
    {
        public Carpet carpet;

        protected override void OnEnable()
        {
            fitToCarpet();
            base.OnEnable();
        }

        private void fitToCarpet()
        {
            // Without a carpet or any edges, the box keeps its serialized values.
            if (!carpet || carpet.edges == null || carpet.edges.Length == 0)
                return;

            // Example: edges at local (0,0), (4,2) and (2,-1) give min (0,-1) and max (4,2), so
            // center (2,0.5) and size (4,3).
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            foreach (var edge in carpet.edges)
            {
                Vector2 pos = transform.InverseTransformPoint(carpet.transform.TransformPoint(edge.pos));
                min = Vector2.Min(min, pos);
                max = Vector2.Max(max, pos);
            }
            center = (min + max) * 0.5f;
            size = max - min;
        }
    }
}
