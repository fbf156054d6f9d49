/*
 * Two spline tools. PlayerTravelRibbonRenderer draws a window of fixed length that slides along
 * the ribbon as the cursor moves from 0 to 1, split into two halves that share one params object.
 * TwistRibbonGenerator finds where two nodes sit along a target spline and walks between them in
 * equal steps, pushing each sample sideways to alternating sides. It writes those samples, plus
 * the two nodes as endpoints, into an output spline and converts them into the output's local
 * space. The output is rebuilt only on Start or by calling forceBuild.
 */
using Swing.Geometry;
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
    using RibbonRenderer = Swing.Geometry.RibbonRenderer;

    public abstract class TwistRibbonRenderer : RibbonRenderer
    {}


    /// <summary>
    /// Renders only the part of the ribbon covered by a window of `length` distance units, placed
    /// by `cursor`.
    /// </summary>
    public abstract class PlayerTravelRibbonRenderer : BaseRibbonRenderer
    {
        /// <summary>
        /// Window length, in the same distance units as ribbon.totalLength.
        /// </summary>
        public float length = 1;
        [ValidatorRange(0.001f, float.PositiveInfinity)]
        public float width = 1;
        [ValidatorRange(0.001f, float.PositiveInfinity)]
        public float tessellationLength = 1;
        [ValidatorRange(1, 32)]
        public int tessellationY = 2;

        [SerializeField]
        [Range(0f, 1f)]
        private float m_cursor;
        /// <summary>
        /// The window position, from 0 to 1. Setting a different value calls buildMeshes at once,
        /// while setting the same value does nothing.
        /// </summary>
        public float cursor
        {
            get
            {
                return this.m_cursor;
            }
            set
            {
                if (this.m_cursor != value)
                {
                    this.m_cursor = value;
                    this.buildMeshes();
                }
            }
        }

        public RibbonExtrusionProfile extrusionProfile;

        /// <summary>
        /// One params instance is created with the renderer, refilled by initParams and handed to
        /// both halves as their segment data.
        /// </summary>
        private readonly RibbonMeshParams meshParams = new RibbonMeshParams();


        private void initParams()
        {
            RibbonMeshParams _meshParams = this.meshParams;
            _meshParams.extrusionWidth = this.width;
            _meshParams.extrusionProfile = this.extrusionProfile;
            _meshParams.use3dNormals = true;
            _meshParams.normalsMode = this.generateNormalsMode;
            _meshParams.tessellationLength = this.tessellationLength;
            _meshParams.tessellationY = this.tessellationY;
        }

        /// <summary>
        /// Leaves both meshes without segments when the ribbon is shorter than the window.
        /// </summary>
        protected override void initSegments(RibbonMesh[] _segmentsArray)
        {
            if (this.ribbon.totalLength < this.length)
                return;
            this.initParams();
            RibbonMesh right = _segmentsArray[0];
            RibbonMesh left = _segmentsArray[1];
            float totalDistance = this.ribbon.totalLength;
            // The cursor travels over totalLength + length, so at 0 the window ends where the
            // ribbon starts and at 1 it begins where the ribbon ends. With totalLength 10, length
            // 2 and cursor 0.5: endDist = 6, startDist = 4, endDist2 = 6.
            float endDist = (totalDistance + this.length) * this.cursor;
            float startDist = Mathf.Max(0, endDist - this.length);
            float endDist2 = Mathf.Min(endDist, totalDistance);
            // U is clipped in proportion to the part of the window cut off by the ribbon's ends.
            // With cursor 0.1: endDist = 1.2, startDist = 0, so uvXStart = InverseLerp(-0.8, 1.2,
            // 0) = 0.4 and uvXEnd = 1.
            float uvXStart = Mathf.InverseLerp(endDist - this.length, endDist, startDist);
            float uvXEnd = Mathf.InverseLerp(endDist - this.length, endDist, endDist2);
            // The two halves take V from 0.5 up to 1 and from 0.5 down to 0, and they have
            // opposite backface signs.
            this.initSegment(right, startDist, endDist2, uvXStart, uvXEnd, 0.5f, 1, 1);
            this.initSegment(left, startDist, endDist2, uvXStart, uvXEnd, 0.5f, 0, -1);
        }

        /// <summary>
        /// Adds one segment over the given distances to the mesh, mapping the UV rectangle over
        /// that span.
        /// </summary>
        private void initSegment(RibbonMesh _segments, float _startDist, float _endDist, float _uvX0, float _uvX1, float _uvY0, float _uvY1, float _backfaceSign)
        {
            RibbonMeshSegment segment = RibbonMeshSegment.getDefault();
            segment.startDist = _startDist;
            segment.endDist = _endDist;
            RectExt uvRect = RectExt.MinMaxUV(_uvX0, _uvX1, _uvY0, _uvY1);
            segment.uv = RibbonUV.fromRect(uvRect, _startDist, _endDist);
            segment.backfaceSign = _backfaceSign;
            segment.data = this.meshParams;
            _segments.add(ref segment);
        }
    }


    [SelectionBase]
    public abstract class TwistRibbonGeneratorNode : BaseMonoBehaviour
    {}
    /// <summary>
    /// Builds a zig-zag spline that runs along `target` from nodeIn to nodeOut, swinging by
    /// twistWidth to alternating sides.
    /// </summary>
    public abstract class TwistRibbonGenerator : BaseMonoBehaviour
    {
        public Spline target;

        public TwistRibbonGeneratorNode nodeIn;
        public TwistRibbonGeneratorNode nodeOut;

        [ValidatorRange(0.001f, float.PositiveInfinity)]
        public float twistInterval = 1;
        [ValidatorRange(0.001f, float.PositiveInfinity)]
        public float twistWidth = 1;
        [ValidatorRange(0.001f, float.PositiveInfinity)]
        public float turnDepth = 1;
        [Range(0, 1)]
        public float twistTension = 0.5f;
        public Angle twistVerticalOffset;

        public Spline output;

        /// <summary>
        /// Returns without touching the output when a reference is missing or when the nodes are
        /// less than one twistInterval apart along the target.
        /// </summary>
        private void buildOutput()
        {
            if (!this.target || !this.output)
                return;
            if (!nodeIn || !nodeOut)
                return;
            // Node positions and right axes are converted into target-local space, because spline
            // sampling and distances work in that space.
            Matrix4x4 toTargetLocalTransform = this.target.transform.worldToLocalMatrix;
            Vector3 inPos = toTargetLocalTransform.MultiplyPoint3x4(this.nodeIn.transform.position);
            Vector3 inBasisX = toTargetLocalTransform.MultiplyVector(this.nodeIn.transform.right);
            Vector3 outPos = toTargetLocalTransform.MultiplyPoint3x4(this.nodeOut.transform.position);
            Vector3 outBasisX = toTargetLocalTransform.MultiplyVector(this.nodeOut.transform.right);
            float inDistance = getClosestDistanceOnSpline(this.target, inPos);
            float outDistance = getClosestDistanceOnSpline(this.target, outPos);
            float endToStartDistance = outDistance - inDistance;
            float distanceDelta = Mathf.Abs(endToStartDistance);
            if (distanceDelta < this.twistInterval)
                return;
            // The distance is split into twistSegmentsCount equal steps. segmentLength keeps the
            // sign of the travel, so the walk can run toward either end of the target.
            int twistSegmentsCount = (int)Math2d.roundToOdd(distanceDelta / this.twistInterval);
            float segmentLength = endToStartDistance / twistSegmentsCount;
            float generalSign = Mathf.Sign(endToStartDistance);

            // Layout: node 0 is nodeIn, nodes 1 to count+1 come from the loop, and the last node
            // is nodeOut. With 3 segments there are 6 nodes.
            int nodeCount = twistSegmentsCount + 3;
            // The node array is reused when its size already matches, so earlier nodes are
            // overwritten in place.
            if (this.output.nodeCount != nodeCount)
                this.output.nodes = ArrayExtensions.createNew<SplineNode>(nodeCount);
            SplineNode[] nodes = this.output.nodes;

            float currentDistance = inDistance;
            float leftMultiplier = 1;
            float segmentScale;
            Vector3 prevPos;
            Vector3 prevTangent;

            // The first sample sits at inDistance, pushed to the +1 side. Each later sample flips
            // the side.
            this.target.getPosDirAtDistance(currentDistance, out prevPos, out prevTangent);
            segmentScale = this.target.getScaleAtDistance(currentDistance);
            prevPos += prevTangent.perpendicular() * (this.twistWidth * segmentScale * leftMultiplier);

            // Runs count+1 times, writing nodes 1 to count+1. The last step samples one segment
            // past outDistance, and that sample only sets the last loop node's tangent length.
            for (int segmentIndex = 0; segmentIndex < twistSegmentsCount + 1; segmentIndex++)
            {
                currentDistance += segmentLength;
                leftMultiplier = -leftMultiplier;

                Vector3 currentPos;
                Vector3 currentTangent;
                this.target.getPosDirAtDistance(currentDistance, out currentPos, out currentTangent);
                segmentScale = this.target.getScaleAtDistance(currentDistance);
                currentPos += currentTangent.perpendicular() * (this.twistWidth * segmentScale * leftMultiplier);

                // Tangent length is the chord to the next sample scaled by twistTension, so 0
                // gives sharp corners.
                float currentTangentLength = Vector3.Distance(prevPos, currentPos) * this.twistTension;
                SplineNode node = nodes[segmentIndex + 1];
                node.tangentMode = PointTangentMode.Smooth;
                node.pos = prevPos;
                node.up = prevTangent.rotate(this.twistVerticalOffset * leftMultiplier);
                // The first and last loop nodes get sideways tangents. Inner nodes get along-track
                // tangents with an alternating turnDepth, and generalSign turns them toward the
                // direction of travel.
                if (segmentIndex == 0 || segmentIndex == twistSegmentsCount)
                {
                    node.tan = prevTangent.perpendicular() * -currentTangentLength;
                }
                else
                {
                    // The signed turnDepth alternates with leftMultiplier, so successive inner
                    // nodes go to opposite sides.
                    node.tan = (prevTangent * currentTangentLength).z(this.turnDepth * leftMultiplier) * generalSign;
                }
                prevPos = currentPos;
                prevTangent = currentTangent;
            }
            // Each endpoint tangent follows its node's right axis and is half the distance to its
            // neighbour.
            SplineNode nodeStart = nodes[0];
            nodeStart.tangentMode = PointTangentMode.Smooth;
            nodeStart.pos = inPos;
            nodeStart.tan = inBasisX * Vector3.Distance(inPos, nodes[1].pos) * 0.5f;
            nodeStart.up = Vector3.up;

            SplineNode nodeEnd = nodes[nodeCount - 1];
            nodeEnd.tangentMode = PointTangentMode.Smooth;
            nodeEnd.pos = outPos;
            nodeEnd.tan = outBasisX * Vector3.Distance(outPos, nodes[nodeCount - 2].pos) * 0.5f;
            nodeEnd.up = Vector3.up;

            // All nodes are still in target-local space. This matrix carries them to world space
            // and then into output-local space.
            Matrix4x4 targetToOutputTransform = this.output.transform.worldToLocalMatrix * this.target.transform.localToWorldMatrix;
            // Assigning to the loop variable changes the array entries, because SplineNode is a
            // reference type, which these writes need in order to compile.
            foreach (SplineNode node in nodes)
            {
                node.pos = targetToOutputTransform.MultiplyPoint3x4(node.pos);
                node.tan = targetToOutputTransform.MultiplyVector(node.tan);
                node.up = targetToOutputTransform.MultiplyVector(node.up);
            }
            this.output.forceUpdate();
        }

        /// <summary>
        /// Turns the closest edge index and edge parameter into a distance along the spline.
        /// </summary>
        private static float getClosestDistanceOnSpline(Spline _spline, Vector3 _point)
        {
            Math2d.ClosestPointToPolyLineResult result = _spline.getClosestPoint(_point);
            return _spline.getDistanceAtEdgeT(result.index, result.edgeT);
        }

        #region Engine.Base
        protected override void Start()
        {
            base.dummy_Start();
            this.buildOutput();
        }
        #endregion

        #region Public methods
        public void forceBuild()
        {
            this.buildOutput();
        }
        #endregion
    }
}
