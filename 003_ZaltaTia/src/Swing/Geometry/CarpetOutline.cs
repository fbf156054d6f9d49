/*
 * Turns a carpet's edge polyline into the per-edge data that outline meshes are built from.
 * buildMesh runs buildEdges, which does four things. It wraps each carpet edge in an Edge and
 * places its inner and outer points along the extrusion vector. It classifies the edge's direction
 * into a side and its joint with the previous edge into a corner kind. It computes trimmed corner
 * points and lays out U coordinates per run of same-side edges. A subclass's buildOutline then
 * reads edges, sizes its buffers through initMesh and fills the shared MeshData, which buildMesh
 * applies last.
 */
using System;
using ZaltaTia;
using UnityEngine;

namespace Swing.Geometry {
    /**
     * <summary>Generates an outline of the carpet: use different meshes (implementations)
     * to decorate the border of the carpet with stuff like grass, rope etc.</summary>
     */
    public abstract class CarpetOutline : CarpetMeshComponent {
        /// <summary>
        /// How an edge joins the previous one, chosen by getCornerPart from the two sides. The
        /// first four are U-turns between opposite sides and take two corner quads, the next eight
        /// join adjacent sides and take one, and Colinear takes none. Per-corner tables are indexed
        /// by the ordinal, so the order matters.
        /// </summary>
        public enum CornerPart {
            TopToBottom,
            RightToLeft,
            LeftToRight,
            BottomToTop,
            LeftTop, 
            RightTop,
            LeftTopInv,
            RightTopInv,
            LeftBotInv,
            RightBotInv,
            LeftBot, 
            RightBot,
            Colinear
        }

        /// <summary>
        /// Direction band of an edge, a quarter turn wide, from getSidePart; the ordinal is used as
        /// an index into per-side tables.
        /// </summary>
        public enum SidePart {
            Top, Right, Left, Bottom
        }
        
        // settings
        public float extrusionMin = 0f;
        /// <summary>
        /// Inner points sit at extrusionMin and outer points at extrusionMax times the extrusion
        /// vector from the edge position; their difference is extrusionLength.
        /// </summary>
        public float extrusionMax = 1f;
        /// <summary>
        /// Height given to outer vertices by the subclasses; with embossAffectsTile it also
        /// lengthens the tile, since the slanted width is used as tileFactor.
        /// </summary>
        public float emboss = 0f;
        public bool embossAffectsTile = false;
        /// <summary>
        /// Derived by initProperties, which buildEdges reruns so changed settings take effect on
        /// every rebuild.
        /// </summary>
        protected float extrusionLength;
        protected float tileFactor;
        /// <summary>
        /// Tile length in units of tileFactor, so U advances by one for every tileLength·tileFactor
        /// of outline length.
        /// </summary>
        public float tileLength = 1f;
        /**
         * <summary>The number of sub-tiles. 1: draw the full side, 2: can draw half a side, 4: a quarter of a side, etc</summary>
         */
        [Tooltip("The number of sub-tiles. 1: draw the full side, 2: can draw half a side, 4: a quarter of a side, etc")]
        [Range(0, 4)]
        public int tileSnap= 1;
        protected float oneOverTileLength;
        /// <summary>
        /// When set, initMesh allocates colors and subclasses zero the alpha of outer vertices.
        /// </summary>
        [Tooltip("Fade out the ouside vertices?")]
        public bool fadeOutColor = false;
        /// <summary>
        /// Without this, normals stay null; second UVs are only allocated when this and
        /// generateWeights are both set.
        /// </summary>
        public bool generateNormals = false;
        [DependsOn("generateNormals")]
        public bool generateWeights = false;

        // state
        public class Edge {
            /// <summary>
            /// Source carpet edge; the properties below forward its geometry, while the public
            /// fields hold what buildEdges computes.
            /// </summary>
            readonly Carpet.Edge edge;
            public float angle;
            public SidePart sidePart;
            /// <summary>
            /// p0 and p1 are the inner and outer points. cornerA0/A1 project the p0→p1 span from p0
            /// onto this edge's direction and normal. cornerB0/B1 do the same at the next edge's
            /// start with its previous direction and normal, but are stored on this earlier edge.
            /// </summary>
            public Vector2 p0, p1, cornerA0, cornerA1, cornerB0, cornerB1;
            /// <summary>
            /// Turn from the previous direction to this one, wrapped by Math2d.wrapAngle; a
            /// negative value marks an outside corner.
            /// </summary>
            public float cornerAngle;
            public CornerPart cornerPart;
            /// <summary>
            /// Length of the edge's inner row between its trimmed ends, from computeRawUvLength.
            /// </summary>
            public float rawUvLength;
            /// <summary>
            /// U range of the edge inside its same-side run; each run starts again at 0.
            /// </summary>
            public float uvX0, uvX1;

            public Edge(Carpet.Edge _edge)
            {
                edge = _edge;
            }

            public bool open { get { return edge.open; } }
            public Vector2 pos { get { return edge.pos; } }
            public Vector2 dir { get { return edge.dir; } }
            public Vector2 normal { get { return edge.normal; } }
            public float length { get { return edge.length; } }
            public Vector2 dir0 { get { return edge.dir0; } }
            public Vector2 normal0 { get { return edge.normal0; } }
            public Vector2 cornerNormal { get { return edge.cornerNormal; } }
            public Vector2 extrusionVector { get { return edge.extrusionVector; } }

            public Vector2 getExtrudedVector(float _extrusion) {
                return extrusionVector * _extrusion;
            }

            public Vector2 getExtrudedPoint(float _extrusion) {
                return pos + getExtrudedVector(_extrusion);
            }

            /// <summary>
            /// p1 − p0 limited to extrusionLength·√2, the diagonal of a square of side
            /// extrusionLength; with extrusionLength 1, a longer vector is cut to about 1.414.
            /// </summary>
            public Vector2 getCornerVectorClamped(float _extrusionLength) {
                return Vector2.ClampMagnitude(p1 - p0, _extrusionLength * Constants.sqrt2);
            }

            public bool cornerIsOutside { get { return cornerAngle < 0; } }
            public bool cornerIsColinear { get { return cornerPart == CornerPart.Colinear; } }
            public int cornerCount { get { return getCornerCount(cornerPart); } }
            /// <summary>
            /// Valid only for the four U-turn kinds; for any other kind the helper throws.
            /// </summary>
            public CornerPart cornerPart1 { get { return getCornerPart1(cornerPart); } }
            public CornerPart cornerPart2 { get { return getCornerPart2(cornerPart); } }
        }

        protected CarpetOutline() {}

        /// <summary>
        /// Same length as carpet.edges, but the final slot refers to the first Edge, so code
        /// reading edges[i + 1] wraps around.
        /// </summary>
        public Edge[] edges;

        /// <summary>
        /// Called after buildEdges; implementations read edges[i + 1], so edges[_max] serves as the
        /// next edge of the last one.
        /// </summary>
        protected abstract void buildOutline(int _min, int _max, Mesh _mesh);
        /// <summary>
        /// Working buffers reused across rebuilds; initMesh resizes them and buildMesh copies them
        /// into the Unity mesh.
        /// </summary>
        protected readonly MeshData mesh = new MeshData();

        protected override void Awake()
        {
            dummy_Awake();
            initProperties();
        }

        /// <summary>
        /// Example: extrusionMin 0, extrusionMax 3 and emboss 4 with embossAffectsTile give
        /// extrusionLength 3 and tileFactor 5, so with tileLength 1 one tile spans 5 units.
        /// </summary>
        void initProperties() {
            extrusionLength = extrusionMax - extrusionMin;
            tileFactor = embossAffectsTile ? new Vector2(extrusionLength, emboss).magnitude : extrusionLength;
            oneOverTileLength = 1f / (tileLength * tileFactor);
        }

        /// <summary>
        /// Expects an angle already wrapped to one turn. Bands are a quarter turn centred on 0,
        /// π/2, π and 3π/2; π/2 gives Left, and 2π − 0.1 falls back to Top.
        /// </summary>
        public static SidePart getSidePart(float _angle) {
            if( _angle < Constants.piOver4 ) return SidePart.Top;
            if( _angle < Constants.piOver4 * 3f ) return SidePart.Left;
            if( _angle < Constants.piOver4 * 5f ) return SidePart.Bottom;
            if( _angle < Constants.piOver4 * 7f ) return SidePart.Right;
            return SidePart.Top;
        }

        /// <summary>
        /// Equal sides give Colinear, opposite sides a U-turn and adjacent sides a one-piece
        /// corner. For example, Top then Right gives RightTop, while Right then Top gives
        /// RightTopInv. Values outside the four sides throw.
        /// </summary>
        public static CornerPart getCornerPart(SidePart _prevSide, SidePart _curSide)
        {
            switch (_prevSide)
            {
                case SidePart.Top:
                    switch (_curSide)
                    {
                        case SidePart.Top:
                            return CornerPart.Colinear;
                        case SidePart.Right:
                            return CornerPart.RightTop;
                        case SidePart.Left:
                            return CornerPart.LeftTopInv;
                        case SidePart.Bottom:
                            return CornerPart.TopToBottom;
                        default:
                            throw new ArgumentOutOfRangeException("_curSide");
                    }
                case SidePart.Right:
                    switch (_curSide)
                    {
                        case SidePart.Top:
                            return CornerPart.RightTopInv;
                        case SidePart.Right:
                            return CornerPart.Colinear;
                        case SidePart.Left:
                            return CornerPart.RightToLeft;
                        case SidePart.Bottom:
                            return CornerPart.RightBot;
                        default:
                            throw new ArgumentOutOfRangeException("_curSide");
                    }
                case SidePart.Left:
                    switch (_curSide)
                    {
                        case SidePart.Top:
                            return CornerPart.LeftTop;
                        case SidePart.Right:
                            return CornerPart.LeftToRight;
                        case SidePart.Left:
                            return CornerPart.Colinear;
                        case SidePart.Bottom:
                            return CornerPart.LeftBotInv;
                        default:
                            throw new ArgumentOutOfRangeException("_curSide");
                    }
                case SidePart.Bottom:
                    switch (_curSide)
                    {
                        case SidePart.Top:
                            return CornerPart.BottomToTop;
                        case SidePart.Right:
                            return CornerPart.RightBotInv;
                        case SidePart.Left:
                            return CornerPart.LeftBot;
                        case SidePart.Bottom:
                            return CornerPart.Colinear;
                        default:
                            throw new ArgumentOutOfRangeException("_curSide");
                    }
                default:
                    throw new ArgumentOutOfRangeException("_prevSide");
            }
        }

        public static int getCornerCount(CornerPart _cornerPart) {
            switch (_cornerPart) {
                case CornerPart.TopToBottom:
                case CornerPart.RightToLeft:
                case CornerPart.LeftToRight:
                case CornerPart.BottomToTop:
                    return 2;
                case CornerPart.LeftTop:
                case CornerPart.RightTop:
                case CornerPart.LeftTopInv:
                case CornerPart.RightTopInv:
                case CornerPart.LeftBotInv:
                case CornerPart.RightBotInv:
                case CornerPart.LeftBot:
                case CornerPart.RightBot:
                    return 1;
                case CornerPart.Colinear:
                    return 0;
                default:
                    throw new ArgumentOutOfRangeException("_cornerPart");
            }
        }

        /// <summary>
        /// Splits a U-turn into the one-piece corner used by its first quad; getCornerPart2 gives
        /// the second. TopToBottom, for example, becomes RightTop then RightBot, and non-U-turns
        /// throw.
        /// </summary>
        public static CornerPart getCornerPart1(CornerPart _cornerPart)
        {
            switch (_cornerPart)
            {
                case CornerPart.TopToBottom:
                    return CornerPart.RightTop;
                case CornerPart.RightToLeft:
                    return CornerPart.RightBot;
                case CornerPart.LeftToRight:
                    return CornerPart.LeftTop;
                case CornerPart.BottomToTop:
                    return CornerPart.LeftBot;
                default:
                    throw new ArgumentOutOfRangeException("_cornerPart");
            }
        }

        public static CornerPart getCornerPart2(CornerPart _cornerPart)
        {
            switch (_cornerPart)
            {
                case CornerPart.TopToBottom:
                    return CornerPart.RightBot;
                case CornerPart.RightToLeft:
                    return CornerPart.LeftBot;
                case CornerPart.LeftToRight:
                    return CornerPart.RightTop;
                case CornerPart.BottomToTop:
                    return CornerPart.LeftTop;
                default:
                    throw new ArgumentOutOfRangeException("_cornerPart");
            }
        }

        protected override void buildMesh(Mesh _mesh)
        {
            // With fewer than two nodes, no edge data is built and an empty mesh is applied.
            if (carpet.nodeCount < 2) {
                mesh.clear();
                mesh.apply(_mesh, true);
                return;
            }

            buildEdges();
            buildOutline(0, carpet.edgeCount, _mesh);
            mesh.apply(_mesh, true);
        }

        protected void buildEdges()
        {
            // Reruns initProperties so settings changed since Awake are used.
            initProperties();
            // The loop stops before the last slot, which is filled afterwards with a reference to
            // edges[0].
            int lasti = carpet.edges.Length - 1;
            edges = new Edge[lasti + 1];
            int i;
            Edge edge;
            // init properties
            for (i = 0; i < lasti; i++)
            {
                edge = edges[i] = new Edge(carpet.edges[i]);
                edge.p0 = edge.pos + edge.extrusionVector*extrusionMin;
                edge.p1 = edge.pos + edge.extrusionVector*extrusionMax;
                // The joint is classified by comparing the previous direction dir0 with dir; both
                // angles are wrapped before getSidePart.
                float prevAngle = Math2d.wrapAngle2Pi(Math2d.getAngleFast(edge.dir0));
                float curAngle = Math2d.wrapAngle2Pi(Math2d.getAngleFast(edge.dir));
                SidePart prevSide = getSidePart(prevAngle);
                SidePart curSide = getSidePart(curAngle);
                edge.sidePart = curSide;
                edge.cornerPart = getCornerPart(prevSide, curSide);
                edge.angle = curAngle;
                edge.cornerAngle = Math2d.wrapAngle(curAngle - prevAngle);
            }
            // For an open polyline, the first and the last built edges are marked Colinear, so
            // getCornerCount gives 0 for them.
            if (!carpet.closePolyline) {
                edges[0].cornerPart = CornerPart.Colinear;
                edges[lasti - 1].cornerPart = CornerPart.Colinear;
            }
            // Aliasing lets the following loops and buildOutline read edges[i + 1] without a
            // bounds case.
            edges[lasti] = edges[0];
            // compute corners
            for (i = 0; i < lasti; i++)
            {
                Edge e0 = edges[i], e1 = edges[i+1];
                e0.cornerA0 = e0.p0 + (e0.p1 - e0.p0).project(e0.dir);
                e0.cornerA1 = e0.p0 + (e0.p1 - e0.p0).project(e0.normal);
                e0.cornerB0 = e1.p0 + (e1.p1 - e1.p0).project(e1.dir0);
                e0.cornerB1 = e1.p0 + (e1.p1 - e1.p0).project(e1.normal0);
            }
            // compute uv lengths
            i = 0;
            while( i < lasti ) {
                // Open edges get no U range and break runs.
                if( edges[i].open ) { i++; continue; }
                // compute total length of side section
                int j = i;
                float totalRawLength = 0;
                Edge ei, ej;
                // Collects consecutive closed edges on one side; the run ends at a side change, an
                // open edge or the wrap slot. Each edge's length needs the next edge, because its
                // end is trimmed at that corner.
                do {
                    ei = edges[j];
                    ej = edges[++j];
                    ei.rawUvLength = computeRawUvLength(ei, ej);
                    totalRawLength += ei.rawUvLength;
                } while (ei.sidePart == ej.sidePart && !ej.open && j < lasti);
                float uvLength, rawFactor;
                // Snapping rounds the run to whole sub-tiles and stretches every edge in it
                // equally. Example: total 3.4, oneOverTileLength 1 and tileSnap 2 give 6.8;
                // rounded to 7, that is uvLength 3.5 and rawFactor about 1.03.
                if (tileSnap > 0) {
                    uvLength = totalRawLength * oneOverTileLength * tileSnap;
                    uvLength = Math2d.roundOrOne(uvLength) / tileSnap;
                    rawFactor = uvLength / totalRawLength;
                }
                else {
                    // Without snapping, U is the raw world length scaled by oneOverTileLength.
                    rawFactor = oneOverTileLength;
                }
                float curT = 0;
                int k;
                Edge e;
                // U is cumulative, so each edge's uvX0 equals the previous edge's uvX1, and a
                // snapped run ends at uvLength.
                for (k = i; k < j; k++) {
                    e = edges[k];
                    e.uvX0 = curT;
                    curT += e.rawUvLength*rawFactor;
                    e.uvX1 = curT;
                }
                i = j;
            }
        }

        /// <summary>
        /// Measures the inner row from this edge's start to the next joint. Trimmed A or B points
        /// are used only at inside, non-colinear corners, matching where the inner row of the quads
        /// begins and ends.
        /// </summary>
        static float computeRawUvLength(Edge e0, Edge e1) {
            bool cornerIsColinearPrev = e0.cornerIsColinear;
            bool cornerIsColinearNext = e1.cornerIsColinear;
            Vector2 p0 = e0.cornerIsOutside || cornerIsColinearPrev ? e0.p0 : e0.cornerA0;
            Vector2 p1 = e1.cornerIsOutside || cornerIsColinearNext ? e1.p0 : e0.cornerB0; // look at prev corner for B, which is shared with the next edge
            return (p1 - p0).magnitude;
        }

        /// <summary>
        /// Subclasses widen this when other settings need colors.
        /// </summary>
        protected virtual bool needsColors { get {
            return fadeOutColor;
        } }

        /// <summary>
        /// Colors start white; normals and second UVs stay null when not requested, so writers must
        /// check the same settings first.
        /// </summary>
        protected void initMesh(int _vertexCount, int _triangleCount) {
            mesh.resizeVertices(_vertexCount);
            mesh.resizeTriangles(_triangleCount);
            mesh.resizeUVs(_vertexCount);
            mesh.colors = needsColors ? mesh.resizeAndClearColors(_vertexCount, Color.white) : null;
            mesh.normals = generateNormals ? mesh.resizeNormals(_vertexCount) : null;
            mesh.uv2s = generateNormals && generateWeights ? mesh.resizeAndClearUV2s(_vertexCount) : null;
        }

        protected override string newMeshName { get { return "outline"; } }
    }
}
