/*
 * A piecewise Bezier path over an array of SplineNode, where each node owns the edge to the next
 * node. updateNodes links every node to its successor, wrapping the last to the first, then fills
 * in each edge's cumulative plain and scaled start distances and the totals. The distance queries
 * walk these edges linearly. Enabling the component or calling forceUpdate recomputes them and
 * then notifies every SplineComponent on the same GameObject, which is how mesh components
 * rebuild. During a scene build with MeshManager.bakeMeshesOnBuild set, every mesh component is
 * baked, and failures are logged instead of propagated.
 */
namespace Swing.Geometry
{
    using System;
    using System.Collections.Generic;

    using Swing.Editor;
    using ZaltaTia;

    using UnityEngine;

    public abstract class Spline : BaseMonoBehaviour, IBuildSceneCallback
    {
        /// <summary>
        /// isBakingMeshes is true only for the duration of the bake. The catch ensures it is
        /// cleared even when baking throws.
        /// </summary>
        void IBuildSceneCallback.onBuildScene()
        {
            if (!MeshManager.bakeMeshesOnBuild)
                return;

            MeshManager.isBakingMeshes = true;

            try
            {
                bakeMeshes();
            }
            catch (Exception e)
            {
                Debug.Log("Error while baking mesh in scenes on spline {0}".format(name));
                Debug.Log(e.Message);
            }

            MeshManager.isBakingMeshes = false;
        }

        /// <summary>
        /// Nodes are refreshed first so that each component bakes against current edge data. A
        /// component that throws is logged, and the remaining ones still bake.
        /// </summary>
        private void bakeMeshes()
        {
            updateNodes();
            using (var pooled = ListPool<ISplineMeshComponent>.shared.get())
            {
                var components = pooled.item;
                GetComponents(components);

                foreach (var c in components)
                {
                    try
                    {
                        c.bake();
                    }
                    catch (Exception e)
                    {
                        Debug.Log($"Error while baking mesh component in scenes on spline {name}".format());
                        Debug.Log(e.Message);
                    }
                }
            }
        }

        #region bezier
        public SplinePoint at(int _edgeIndex, float _edgeT)
        {
            return new SplinePoint(this, _edgeIndex, _edgeT);
        }

        public SplinePoint at(float _distance)
        {
            return new SplinePoint(this, _distance);
        }

        /// <summary>
        /// Maps a distance along the scaled length to an edge index and local t, then builds the
        /// point from those two values.
        /// </summary>
        public SplinePoint atScaled(float _distance)
        {
            int edgeIndex;
            float edgeT;
            getEdgeTAtScaledDistance(_distance, out edgeIndex, out edgeT);
            return new SplinePoint(this, edgeIndex, edgeT);
        }

        internal virtual Vector3 internal_getPos(SplinePoint _point)
        {
            return _point.edge.bezier.getPos(_point.edgeT);
        }

        internal virtual Vector3 internal_getTan(SplinePoint _point)
        {
            return _point.edge.bezier.getTan(_point.edgeT);
        }

        internal virtual Vector3 internal_getDir(SplinePoint _point)
        {
            return _point.edge.bezier.getDir(_point.edgeT);
        }

        internal virtual Vector3 internal_getNormal(SplinePoint _point)
        {
            return _point.edge.bezier.getNormal(_point.edgeT);
        }

        internal virtual bool internal_getOpen(SplinePoint _point)
        {
            return _point.node.open;
        }

        /// <summary>
        /// Position and frame come from _distance; scale and uvDist come from _distance +
        /// _uvDistOffset when the offset is non-zero. With offset 0.5 at distance 2, the position
        /// is taken at 2 and scale and uvDist at 2.5, and the returned edgeIndex and edgeT then
        /// belong to 2.5. Without 3D normals the frame is 2D: right is the curve direction, up its
        /// perpendicular, and forward world +Z.
        /// </summary>
        public virtual SplinePointBaked atDistanceBaked(float _distance, float _uvDistOffset, bool _use3dNormals = false)
        {
            int edgeIndex;
            float edgeT;
            var node = getEdgeTAtDistance(_distance, out edgeIndex, out edgeT);

            var point = node.bezierEdge;

            SplinePointBaked outPosition = default;
            outPosition.pos = point.bezier.getPos(edgeT);

            if (_use3dNormals)
                node.getRotationAtT(edgeT, out outPosition.right, out outPosition.up, out outPosition.forward);
            else
            {
                outPosition.right = point.bezier.getDir(edgeT);
                outPosition.up = outPosition.right.perpendicular();
                outPosition.forward = Vector3.forward;
            }

            if (_uvDistOffset.approx(0))
            {
                outPosition.scale = point.scaleBezier.getPos(edgeT);
                outPosition.uvDist = getScaledDistanceAtEdgeT(edgeIndex, edgeT);
            }
            else
            {
                point = getEdgeTAtDistance(_distance + _uvDistOffset, out edgeIndex, out edgeT).bezierEdge;

                outPosition.scale = point.scaleBezier.getPos(edgeT);
                outPosition.uvDist = getScaledDistanceAtEdgeT(edgeIndex, edgeT);
            }

            outPosition.edgeIndex = edgeIndex;
            outPosition.edgeT = edgeT;

            return outPosition;
        }

        #endregion

        #region Edge queries
        /// <summary>
        /// Edges are stored in the nodes: node i carries the edge from node i to node i+1, and the
        /// last node's edge wraps to node 0.
        /// </summary>
        private SplineNode[] edges
        {
            get { return nodes; }
        }

        private float length
        {
            get { return totalLength; }
        }

        private float scaledLength
        {
            get { return totalScaledLength; }
        }

        /// <summary>
        /// nodes.Length - 1 when open, nodes.Length when closed, and 0 below two nodes. Only
        /// updateSpline and updateNodes set it.
        /// </summary>
        private int edgeCount
        {
            get;
            set;
        }

        public SplineNode getEdgeTAtDistance(float _distance, out float _edgeT)
        {
            int edgeIndex;
            return getEdgeTAtDistance(_distance, out edgeIndex, out _edgeT);
        }

        /// <summary>
        /// Finds the first edge whose end lies beyond _distance, then computes local t from the
        /// remainder. With edge lengths 2 and 3 (ends 2 and 5), distance 3 gives edge 1 with t for
        /// 1 unit. Distances at or past the total clamp to the last edge at t 1.
        /// </summary>
        public SplineNode getEdgeTAtDistance(float _distance, out int _edgeIndex, out float _edgeT)
        {
            for (var i = 0; i < edgeCount; i++)
            {
                var edge = edges[i];
                if (edge.endDist > _distance)
                {
                    _edgeIndex = i;
                    _edgeT = edge.getTAtDistance(_distance - edge.startDist);
                    return edge;
                }
            }

            _edgeIndex = edgeCount - 1;
            _edgeT = 1f;
            return edges[_edgeIndex];
        }

        /// <summary>
        /// An index past the last edge returns the full length.
        /// </summary>
        public float getDistanceAtEdgeT(int _edgeIndex, float _edgeT)
        {
            if (_edgeIndex > edgeCount - 1)
                return length;

            var edge = edges[_edgeIndex];
            return edge.startDist + edge.getDistanceAtT(_edgeT);
        }

        protected BezierPoint43Scaled atInternal(int _edgeIndex, float _edgeT)
        {
            BezierPoint43Scaled point;
            point.edge = edges[_edgeIndex].bezierEdge;
            point.edgeIndex = _edgeIndex;
            point.edgeT = _edgeT;
            return point;
        }

        protected BezierPoint43Scaled atInternal(float _distance)
        {
            BezierPoint43Scaled point = default;
            var node = getEdgeTAtDistance(_distance, out point.edgeIndex, out point.edgeT);
            point.edge = node.bezierEdge;

            return point;
        }

        /// <summary>
        /// Same scan as getEdgeTAtDistance, but using the scaled distances that updateNodes filled
        /// in.
        /// </summary>
        public SplineNode getEdgeTAtScaledDistance(float _distance, out int _edgeIndex, out float _edgeT)
        {
            for (var i = 0; i < edgeCount; i++)
            {
                var edge = edges[i];
                if (edge.scaledEndDist > _distance)
                {
                    _edgeIndex = i;
                    _edgeT = edge.getTAtScaledDistance(_distance - edge.scaledStartDist);
                    return edge;
                }
            }

            _edgeIndex = edgeCount - 1;
            _edgeT = 1f;
            return edges[_edgeIndex];
        }

        public float getScaledDistanceAtEdgeT(int _edgeIndex, float _edgeT)
        {
            if (_edgeIndex > edgeCount - 1)
                return scaledLength;

            var edge = edges[_edgeIndex];
            return edge.scaledStartDist + edge.getScaledDistanceAtT(_edgeT);
        }

        protected BezierPoint43Scaled atScaledInternal(float _distance)
        {
            BezierPoint43Scaled point = default;
            var node = getEdgeTAtScaledDistance(_distance, out point.edgeIndex, out point.edgeT);
            point.edge = node.bezierEdge;

            return point;
        }

        /// <summary>
        /// Finds the point at the scaled distance, then reads that same point's unscaled curve
        /// distance; unscaledDistToScaled does the reverse.
        /// </summary>
        public float scaledDistToUnscaled(float _scaledDist)
        {
            return atScaledInternal(_scaledDist).curveDist;
        }

        public float unscaledDistToScaled(float _unscaledDist)
        {
            return atInternal(_unscaledDist).scaledCurveDist;
        }
        #endregion

        #region bounds
        /// <summary>
        /// Encapsulates the control points of every node's edge, including the wrapping edge even
        /// when the spline is open. Control points bound a Bezier curve, so the box can be larger
        /// than the drawn path.
        /// </summary>
        public Bounds computeBounds()
        {
            var bounds = new Bounds(nodes[0].pos, Vector3.zero);
            for (int i = 0,
                     c = nodes.Length; i < c; i++)
            {
                var e = nodes[i].bezierEdge;
                bounds.Encapsulate(e.bezier.p1);
                bounds.Encapsulate(e.bezier.p2);
                bounds.Encapsulate(e.bezier.p3);
            }

            return bounds;
        }

        /// <summary>
        /// Widens each control-polygon segment sideways by _halfWidth, to cover a ribbon of that
        /// half-width.
        /// </summary>
        public Bounds computeBounds(float _halfWidth)
        {
            var bounds = new Bounds(nodes[0].pos, Vector3.zero);
            for (int i = 0, c = nodes.Length; i < c; i++)
            {
                var e = nodes[i].bezierEdge;
                encapsulate(ref bounds, e.bezier.p0, e.bezier.p1, _halfWidth);
                encapsulate(ref bounds, e.bezier.p1, e.bezier.p2, _halfWidth);
                encapsulate(ref bounds, e.bezier.p2, e.bezier.p3, _halfWidth);
            }

            return bounds;
        }

        /// <summary>
        /// perpendicular() of the segment direction gives the sideways offset, and the four corners
        /// of the widened segment are added.
        /// </summary>
        private static void encapsulate(ref Bounds _bounds, Vector3 _p0, Vector3 _p1, float _halfWidth)
        {
            var d = (_p1 - _p0).normalized.perpendicular();
            _bounds.Encapsulate(_p0 - d * _halfWidth);
            _bounds.Encapsulate(_p0 + d * _halfWidth);
            _bounds.Encapsulate(_p1 - d * _halfWidth);
            _bounds.Encapsulate(_p1 + d * _halfWidth);
        }

        #endregion
        public SplineNode[] nodes;
        public int nodeCount { get { return nodes.Length; } }

        public bool closePolyline;

        /// <summary>
        /// Needs at least two nodes and a first edge of non-zero length, which requires updateNodes
        /// to have run.
        /// </summary>
        public bool isValid
        {
            get
            {
                return nodeCount > 1 &&
                    nodes[0].length > 0;
            }
        }

        /// <summary>
        /// Wraps around: node 0's previous node is the last one, and the last node's next node is
        /// node 0.
        /// </summary>
        public SplineNode getPrevNode(int _i)
        {
            return nodes[_i == 0 ? nodes.Length - 1 : _i - 1];
        }

        public SplineNode getNextNode(int _i)
        {
            return nodes[_i == nodes.Length - 1 ? 0 : _i + 1];
        }

        private readonly List<SplineComponent> subComponents = new List<SplineComponent>();

        public float totalLength { get; private set; }
        public float totalClosedLength { get; private set; }
        public float totalScaledLength { get; private set; }
        public float totalScaledClosedLength { get; private set; }

        public Vector3 getPosAtDistance(float _distance)
        {
            return at(_distance).pos;
        }

        public Vector3 getDirAtDistance(float _distance)
        {
            return at(_distance).dir;
        }

        public float getScaleAtDistance(float _distance)
        {
            float edgeT;
            var node = getEdgeTAtDistance(_distance, out edgeT);
            return node.getScaleAtT(edgeT);
        }

        public void getPosDirAtDistance(float _distance,
            out Vector3 _pos, out Vector3 _normalizedDir)
        {
            var point = at(_distance);
            _pos = point.pos;
            _normalizedDir = point.dir;
        }

        public void getPosNormalAtDistance(float _distance,
            out Vector3 _pos, out Vector3 _normal)
        {
            var point = at(_distance);
            _pos = point.pos;
            _normal = point.dir.perpendicular();
        }

        public void getTransformAtDistance(float _distance,
            out Vector3 _pos, out Vector3 _right, out Vector3 _up, out Vector3 _forward, out float _scale)
        {
            var point = at(_distance);
            _pos = point.pos;
            point.node.getRotationAtT(point.edgeT, out _right, out _up, out _forward);
            _scale = point.scale;
        }

        public Math2d.ClosestPointToPolyLineResult getClosestPoint(Vector3 _point)
        {
            // With no edge tested, such as a single node on an open spline, the result keeps index
            // -1 and an infinite distance.
            var result = new Math2d.ClosestPointToPolyLineResult
            {
                distance = float.PositiveInfinity,
                index = -1,
                edgeT = -1f,
                point = Vector3.zero
            };

            // Counts edges from closePolyline directly rather than using the cached edgeCount.
            var edgeCount = closePolyline ? nodes.Length : nodes.Length - 1;

            for (var i = 0; i < edgeCount; i++)
            {
                var node = nodes[i];
                var edgeResult = Math2d.distancePointBezier(_point, node.bezierEdge.bezier);

                if (edgeResult.distance < result.distance)
                {
                    result.index = i;
                    result.distance = edgeResult.distance;
                    result.edgeT = edgeResult.edgeT;
                    result.point = edgeResult.point;
                }
            }

            return result;
        }

        /// <summary>
        /// Below two nodes, all lengths and the edge count are zeroed instead of building edges.
        /// Subcomponents are notified in both cases.
        /// </summary>
        private void updateSpline(SplineUpdateType _updateType)
        {
            if (nodeCount >= 2)
            {
                updateNodes();
            }
            else
            {
                totalClosedLength = 0f;
                totalLength = 0f;
                totalScaledClosedLength = 0;
                totalScaledLength = 0;
                edgeCount = 0;
            }

            updateSubComponents(_updateType);
        }

        protected virtual void updateNodes()
        {
            var count = nodes.Length;
            // Starts from the last node so the first step links last to first, closing the loop;
            // each later step links a node to the next one.
            var node = nodes[count - 1];
            for (int i = 0; i < count; i++)
            {
                var current = nodes[i];
                node.initBezier(current);
                node = current;
            }

            totalClosedLength = 0f;
            totalScaledClosedLength = 0f;
            for (int i = 0; i < count; i++)
            {
                var edge = nodes[i].bezierEdge;
                // Every edge, the closing one included, gets cumulative start distances. Lengths
                // 2, 3 and 4 give starts 0, 2 and 5 and a closed total of 9.
                edge.startDist = totalClosedLength;
                totalClosedLength += edge.length;

                edge.scaledStartDist = totalScaledClosedLength;
                totalScaledClosedLength += edge.scaledLength;
            }

            if (closePolyline)
            {
                edgeCount = nodes.Length;
                totalLength = totalClosedLength;
                totalScaledLength = totalScaledClosedLength;
            }
            else
            {
                // An open spline leaves out the closing edge, so its totals are the end distances
                // of the last open edge.
                edgeCount = nodes.Length - 1;
                var edge = nodes[edgeCount - 1].bezierEdge;
                totalLength = edge.endDist;
                totalScaledLength = edge.scaledEndDist;
            }
        }

        // be careful with subcomponents, no bfs on components!
        protected void updateSubComponents(SplineUpdateType _updateType)
        {
            // Cleared and refilled on each update so that components added or removed since the
            // last one are seen. Only this GameObject is searched.
            subComponents.Clear();
            GetComponents<SplineComponent>(subComponents);
            foreach (var component in subComponents)
            {
                component.onSplineUpdate(_updateType);
            }
        }

        protected override void OnEnable()
        {
            dummy_OnEnable();
            updateSpline(SplineUpdateType.Init);
        }

        public void forceUpdate()
        {
            updateSpline(SplineUpdateType.ForceUpdate);
        }

        /// <summary>
        /// Visits each node with its neighbours in wrap-around order, starting with nodes n-2, n-1
        /// and 0, so the first and last nodes are cleaned against each other too.
        /// </summary>
        public void computeTangents(bool _force2D = false)
        {
            var n = nodes.Length;
            if (n < 2)
                return;

            // prepare for 2D quad/box
            if (_force2D)
            {
                foreach (var flatNode in nodes)
                {
                    // Flattening to z = 0 happens before cleanup, so the tangents are cleaned in
                    // the plane.
                    flatNode.pos.z = 0;
                    flatNode.leftTan.z = 0;
                    flatNode.rightTan.z = 0;
                }
            }

            var prevNode = nodes[n - 2];
            var node = nodes[n - 1];
            for (int i = 0; i < n; i++)
            {
                var nextNode = nodes[i];
                SplineNode.cleanupTangents(prevNode, node, nextNode);

                prevNode = node;
                node = nextNode;
            }

            // Closed splines with more than two nodes keep the cleaned end tangents. In every
            // other case, an end flagged linear-unsnapped mirrors its other tangent.
            if (closePolyline && n != 2)
                return;

            // reset tangents
            var firstNode = nodes.first();
            if (firstNode.leftLinearUnsnapped)
                firstNode.leftTan = -firstNode.rightTan;

            var lastNode = nodes.last();
            if (lastNode.rightLinearUnsnapped)
                lastNode.rightTan = -lastNode.leftTan;
        }
    }
}
