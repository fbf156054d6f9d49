using UnityEngine;

namespace Swing.Geometry
{
    /// <summary>
    /// A ribbon wound as a spiral around its origin. unrollCursor goes from 0 (wound) to 1 (laid
    /// straight along X).
    /// </summary>
    public abstract class SpiralRibbon : Ribbon
    {
        public float spacingBetweenArms = 0.2f;
        public float innerRadius = 0.1f;

        [SerializeField]
        [Range(0, 1)]
        private float m_unrollCursor = 1f;

        private float[] nodeDists;

        public float unrollCursor
        {
            get { return m_unrollCursor; }
            set
            {
                if (m_unrollCursor == value)
                    return;
                m_unrollCursor = value;
                unroll();
                forceUpdate();
            }
        }

        /// <summary>
        /// Keeps each node's distance from the first node and winds it onto the spiral by
        /// 1 - unrollCursor.
        /// </summary>
        private void unroll()
        {
            if (nodes == null || nodes.Length < 2)
                return;
            // The distances are taken from the nodes as first laid out, before any winding.
            if (nodeDists == null || nodeDists.Length != nodes.Length)
            {
                nodeDists = new float[nodes.Length];
                for (int i = 1; i < nodes.Length; i++)
                    nodeDists[i] = nodeDists[i - 1] + (nodes[i].pos - nodes[i - 1].pos).magnitude;
            }
            for (int i = 0; i < nodes.Length; i++)
            {
                var node = nodes[i];
                float dist = nodeDists[i];
                Vector2 straight = new Vector2(dist, 0f);
                Vector2 wound = Math2d.getSpiralPoint(spacingBetweenArms, innerRadius, Math2d.getSpiralAngle(spacingBetweenArms, innerRadius, dist));
                Vector2 p = Vector2.Lerp(wound, straight, m_unrollCursor);
                node.pos = new Vector3(p.x, p.y, node.pos.z);
            }
            computeTangents();
        }
    }
}
