/*
 * A spline base class that adds a length cursor and optional per-node tweening. Setting
 * lengthCursor to a new value runs the overridable onLengthCursorChange hook and then updates
 * sub-components. When there is at least one tween node per spline node, updateNodes links each
 * tween node to the one before it. getTween turns a tween sample at a given distance into an
 * offset along the curve's up and right axes.
 */
using Swing;
using ZaltaTia;
using UnityEngine;

namespace Swing.Geometry
{
    public abstract class Ribbon : Spline
    {
        public RibbonTweenNode[] tweenNodes;
        [Header("Ribbon")]
        [SerializeField]
        [Range(0, 1)]
        float m_lengthCursor = 1;
        [DependsOn("allowTweening")]
        public float tweenSpeed = 1;
        [DependsOn("allowTweening")]
        [Tooltip("A multiplier for the nodes' amplitude.")]
        public float tweenAmplitude = 1;

        public float lengthCursor
        {
            get { return m_lengthCursor; }
            set
            {
                // Setting the same value does nothing, so neither the hook nor the update runs.
                if (m_lengthCursor == value)
                    return;
                m_lengthCursor = value;
                onLengthCursorChange();
                updateSubComponents(SplineUpdateType.CursorChange);
            }
        }

        protected virtual void onLengthCursorChange()
        {
        }

        public bool allowTweening
        {
            get { return tweenNodes != null && tweenNodes.Length > 0; }
        }

        public Vector4 getTween(float _dist, bool _scaleTangents = false)
        {
            // Returns zero when tweening is off or there are fewer tween nodes than nodes.
            if (!allowTweening || tweenNodes.Length < nodes.Length)
                return default(Vector4);
            SplinePointBaked point = atDistanceBaked(_dist, 0);
            float scale = point.scale;
            Vector3 up = point.up;
            Vector3 scaledUp = up * scale;
            // The x and y of the sample are amounts along up and right; z and w are passed through
            // unchanged.
            Vector4 tween = tweenNodes[point.edgeIndex].bezier.getPos(point.edgeT);
            Vector2 upAxis = _scaleTangents ? scaledUp : up;
            Vector2 rightAxis = _scaleTangents ? point.right * scale : point.right;
            Vector2 offset = upAxis * tween.x + rightAxis * tween.y;
            Vector4 result;
            result.x = offset.x;
            result.y = offset.y;
            result.z = tween.z;
            result.w = tween.w;
            return result;
        }

        protected override void updateNodes()
        {
            base.updateNodes();
            if (tweenNodes == null || tweenNodes.Length < nodes.Length)
                return;
            int count = nodes.Length;
            // previous starts at the last index, so the first node links to the last and the loop
            // closes; with three nodes the pairs are (2,0), (0,1) and (1,2).
            int previous = count - 1;
            for (int i = 0; i < count; ++i)
            {
                tweenNodes[previous].initBezier(ref tweenNodes[i], tweenSpeed, tweenAmplitude);
                previous = i;
            }
        }
    }
}
