/*
 * Builds a spline that climbs through a 4 by 4 grid of points, one node per row, with each row's
 * column chosen by rowStates. Awake lays out the grid and builds once, and generate rebuilds from
 * the current rowStates and unrollCursor. buildOutput places two fixed start nodes, the row nodes
 * and an end node. It then sets tangents from tension and the direction toward the next row, and
 * trims the last segment so a fractional cursor shows a partly grown line.
 */
using System;
using Swing;
using ZaltaTia;
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class RibbonGridGenerator : BaseMonoBehaviour<RibbonGridGenerator>
    {
        public const int width = 4;
        public const int height = 4;
        public Vector2 spacing = new Vector2(5, 5);
        /// <summary>
        /// Indexed as column * width + row.
        /// </summary>
        readonly Vector3[] points = new Vector3[width * height];
        public Spline output;
        [Range(0, 1)]
        public float tension = 0.5f;
        [Range(0, 1)]
        public float nextNodeInfluence = 0.5f;

        [Range(0, 3)]
        [Space(10)]
        public int[] rowStates = new int[height];
        [ValidatorRange(0)]
        public float startOffset = 5;
        [ValidatorRange(0)]
        public float endOffset = 5;
        [Range(0, 1)]
        public float unrollCursor = 1;

        protected override void Awake()
        {
            base.Awake();
            refresh();
        }

        void refresh()
        {
            setupNodes();
            buildOutput();
        }


        void setupNodes()
        {
            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                    points[i * width + j] = (new Vector2(i - 1.5f, j + 1).mult(spacing) + new Vector2(0, startOffset)).withZ(0);
            }
        }

        void buildOutput()
        {
            if (!output)
                return;

            // crank cursor
            int rowCount = Mathf.CeilToInt(unrollCursor * height);
            float unrollInterpolation = 1 - (rowCount - unrollCursor * height);

            // The count covers two start nodes, one node per shown row and one end node; the array
            // is replaced only when the count changes.
            int nodeCount = rowCount + 3;
            if (output.nodeCount != nodeCount)
                output.nodes = ArrayExtensions.createNew<SplineNode>(nodeCount);
            SplineNode[] nodes = output.nodes;

            foreach (var node in nodes)
            {
                node.tangentMode = PointTangentMode.Broken;
                node.rightFlags = node.leftFlags = EdgeTangentFlags.IsReadOnly | EdgeTangentFlags.Auto;
            }

            // 2 first nodes are 'dumb'
            var n0 = nodes[0];
            n0.pos = Vector3.zero;
            n0.tan = Vector3.up;

            var n1 = nodes[1];
            n1.pos = new Vector3(0, startOffset);
            n1.tan = Vector3.up;

            // make squiggly lines
            for (int i = 0; i < rowCount; ++i)
            {
                var node = nodes[i + 1];
                Vector3 from = node.pos;
                // Node i + 2 goes to row i at the column given by rowStates[i].
                Vector3 to = points[rowStates[i] * width + i];
                Vector3 dir = Vector3.up;

                if (i < rowCount - 1)
                {
                    // The tangent points from the previous node toward the next row, blended from
                    // up by nextNodeInfluence; the last shown row keeps straight up.
                    Vector3 peekPos = points[rowStates[i + 1] * width + i + 1];
                    dir = (peekPos - from).normalized;
                    dir = Vector3.Slerp(Vector3.up, dir, nextNodeInfluence);
                    // For the row before the growing one, the tangent also fades back toward up as
                    // unrollInterpolation drops.
                    if (i == rowCount - 2)// if is last
                        dir = Vector3.Slerp(Vector3.up, dir, unrollInterpolation);
                }

                var nextNode = nodes[i + 2];
                nextNode.pos = to;
                nextNode.tan = dir;
            }

            // fix flow with proper tangents
            for (int i = 1; i < nodeCount - 1; ++i)
            {
                var n = nodes[i - 1];
                var am = nodes[i];
                var ap = nodes[i + 1];
                var t = am.tan;
                // Both handles follow the node's direction, each scaled by tension times the
                // distance to that neighbour; the left one is negated so it points backwards.
                am.leftTan = -getTan(n.pos, am.pos, t);
                am.rightTan = getTan(am.pos, ap.pos, t);
            }

            // fix last nodes
            var nLastDummy = nodes[nodeCount - 3];
            var nBeforeLast = nodes[nodeCount - 2];
            var nLast = nodes[nodeCount - 1];

            {
                var dir = Vector3.up;
                // A partial last row is made by cutting the Bezier between the last two row nodes
                // at unrollInterpolation and moving the last row node to the cut. The handles of
                // the left piece are kept.
                if (unrollInterpolation < 1)
                {
                    var b = SplineNode.createBezier(nLastDummy, nBeforeLast);
                    var bSplit = b.splitLeft(unrollInterpolation);
                    nBeforeLast.pos = bSplit.p3;
                    nBeforeLast.tan = bSplit.p3 - bSplit.p2;
                    nLastDummy.rightTan = bSplit.p1 - bSplit.p0;
                }
                // The end node sits endOffset beyond the last row node, along that node's tangent.
                nLast.pos = nBeforeLast.pos + nBeforeLast.tan.normalized * endOffset;
                nLast.tan = getTan(nBeforeLast.pos, nLast.pos, dir);
                output.forceUpdate();
            }
        }

        Vector3 getTan(Vector3 _p0, Vector3 _p1, Vector3 _dir0)
        {
            float dist0 = Vector3.Distance(_p0, _p1);
            // Example: points 5 apart with tension 0.5 give a handle of length 2.5 along a unit
            // _dir0.
            float dt = dist0 * tension;
            Vector3 t0 = _dir0 * dt;
            return t0;
        }

        public void generate()
        {
            buildOutput();
        }
    }
}
