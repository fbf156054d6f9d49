using ZaltaTia;
using UnityEngine;

namespace Swing.Geometry
{
    /**
     * <summary>Generates a mesh simulating ground wall: a wall rising from the ground with a cap on top of it.
     * This is typically used for the border of hill carpet.</summary>
     */
    public abstract class CarpetOutlineGroundWall : CarpetOutline
    {
        /// <summary>
        /// Keeps corner vertices within the extrusionLength diagonal, so sharp angles do not spike
        /// outward.
        /// </summary>
        public bool limitCornerExtrusion = true;

        /// <summary>
        /// The first pass counts quads so the buffers are sized exactly. The fill pass must add
        /// exactly the same quads, or the indices overrun.
        /// </summary>
        protected override void buildOutline(int _min, int _max, Mesh _mesh)
        {
            int quadCount = 0;
            int cornerCount = 0;
            int i;
            Edge e0, e1;
            for (i = _min; i < _max; i++)
            {
                e0 = edges[i];
                e1 = edges[i + 1];
                if (!e0.open)
                {
                    quadCount++;
                }
                if (!e1.open)
                {
                    cornerCount += e1.cornerCount;
                }
            }
            // Example: a closed square with four single-piece corners gives 8 quads, which is 32
            // vertices and 48 triangle indices.
            int maxEdgeCount = quadCount + cornerCount;
            int vertexCount = maxEdgeCount*4;
            int triangleCount = maxEdgeCount*6;
            initMesh(vertexCount, triangleCount);
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;
            Vector2[] uvs = mesh.uvs;
            Color32[] colors = mesh.colors;
            Vector3[] normals = mesh.normals;
            Vector2[] uv2s = mesh.uv2s;
            int iv = 0; // this index is for one quad, so 4 vertices, 6 triangle indices
            for (i = _min; i < _max; i++)
            {
                Edge edge0 = edges[i], edge1 = edges[i + 1];
                if (!edge0.open)
                {
                    // Vertex order is inner start, outer start, outer end, inner end. addQuad's
                    // winding depends on that order.
                    int jv = iv*4;
                    int jt = iv*6;
                    iv ++;
                    
                    bool edge0IsColinWithPrevCorner = edge0.cornerIsColinear;
                    bool edge1IsColinWithNextCorner = edge1.cornerIsColinear;

                    // Each end is trimmed to its A/B corner point only where a corner quad fills
                    // the gap. At colinear joints the ends stay at p0/p1.
                    vertices[jv] = edge0.cornerIsOutside || edge0IsColinWithPrevCorner ? edge0.p0 : edge0.cornerA0;
                    vertices[jv + 1] = !edge0.cornerIsOutside || edge0IsColinWithPrevCorner ? edge0.p1 : edge0.cornerA1;
                    vertices[jv + 2] = !edge1.cornerIsOutside || edge1IsColinWithNextCorner ? edge1.p1 : edge0.cornerB1; // look at prev corner for B, which is shared with the next edge
                    vertices[jv + 3] = edge1.cornerIsOutside || edge1IsColinWithNextCorner ? edge1.p0 : edge0.cornerB0; // look at prev corner for B, which is shared with the next edge

                    addQuad(triangles, jv, jt);

                    // V comes from the side band, with x at the inner row and y at the outer row.
                    // U comes from buildEdges.
                    int si0 = (int) edge0.sidePart;
                    Vector2 sideRanges = sideAtlas[si0];
                    float sideV0 = sideRanges.x;
                    float sideV1 = sideRanges.y;
                    uvs[jv] = new Vector2(edge0.uvX0, sideV0);
                    uvs[jv + 1] = new Vector2(edge0.uvX0, sideV1);
                    uvs[jv + 2] = new Vector2(edge0.uvX1, sideV1);
                    uvs[jv + 3] = new Vector2(edge0.uvX1, sideV0);

                    if( generateNormals )
                    {
                        normals[jv] = edge0.normal;
                        normals[jv + 1] = edge0.normal;
                        normals[jv + 2] = edge0.normal;
                        normals[jv + 3] = edge0.normal;
                    }

                    // Only the outer row is raised; the inner row keeps z 0 from the Vector2
                    // conversion.
                    vertices[jv + 1].z = emboss;
                    vertices[jv + 2].z = emboss;

                    if( fadeOutColor )
                    {
                        colors[jv + 1].a = 0;
                        colors[jv + 2].a = 0;
                    }
                    if( generateWeights )
                    {
                        uv2s[jv + 1].x = 1;
                        uv2s[jv + 2].x = 1;
                    }
                }
                // Corner quads follow the edge quad in the buffers, and iv advances by the number
                // of quads the corner uses.
                if (!edge1.open)
                {
                    int jv = iv*4;
                    int jt = iv*6;
                    iv += edge1.cornerCount;
                    switch (edge1.cornerCount)
                    {
                        case 0:
                            break;
                        case 1:
                            // Vertices 1 and 3 sit on the trimmed ends of the two strips. Vertex 0
                            // (inside corner) or vertex 2 (outside corner) is clamped to the
                            // extrusionLength diagonal.
                            vertices[jv] = limitCornerExtrusion && !edge1.cornerIsOutside ? edge1.p1 - edge1.getCornerVectorClamped(extrusionLength) : edge1.p0;
                            vertices[jv + 1] = edge1.cornerIsOutside ? edge0.cornerB1 : edge0.cornerB0; // B and not A!
                            vertices[jv + 2] = limitCornerExtrusion && edge1.cornerIsOutside ? edge1.p0 + edge1.getCornerVectorClamped(extrusionLength) : edge1.p1;
                            vertices[jv + 3] = edge1.cornerIsOutside ? edge1.cornerA1 : edge1.cornerA0;
                            addQuad(triangles, jv, jt);
                            applyCornerUVs(uvs, jv, (int)edge1.cornerPart);
                            if (generateNormals) applyCornerNormals(normals, jv, edge0, edge1);
                            applyCornerOutside(mesh, jv, edge1.cornerIsOutside);
                            break;
                        case 2:
                            Vector3 v20 = limitCornerExtrusion && !edge1.cornerIsOutside ? edge1.p1 - edge1.getCornerVectorClamped(extrusionLength) : edge1.p0;
                            Vector3 v21 = edge1.cornerIsOutside ? edge0.cornerB1 : edge0.cornerB0; // B and not A!
                            // For a U-turn the outer tip lies along cornerNormal.
                            Vector3 v22 = edge1.p0 + edge1.cornerNormal*extrusionLength;
                            Vector3 v23 = edge1.cornerIsOutside ? edge1.cornerA1 : edge1.cornerA0;

                            Vector3 center = edge1.p0;

                            Vector3 v20fixed = (v21 + v22)/2f;
                            Vector3 v22fixed = (v22 + v23)/2f;

                            // The outer points are rebuilt on a circle of radius
                            // extrusionLength·sqrt2 around p0. For example, extrusionLength 1
                            // gives a radius of about 1.414.
                            Vector3 newV20 = center + (v20fixed - center).normalized*extrusionLength*Constants.sqrt2;
                            Vector3 newV22 = center + (v22fixed - center).normalized*extrusionLength*Constants.sqrt2;
                            // The two quads share this midpoint so the seam between them matches.
                            Vector3 newV21 = (newV20 + newV22)/2f;

                            // The second quad follows directly: 4 vertices and 6 indices after the
                            // first.
                            int iv0 = jv;
                            int iv1 = jv + 4;
                            int it0 = jt;
                            int it1 = jt + 6;

                            vertices[iv0] = v20;
                            vertices[iv0 + 1] = v21;
                            vertices[iv0 + 2] = newV20;
                            vertices[iv0 + 3] = newV21;

                            vertices[iv1] = v20;
                            vertices[iv1 + 1] = newV21;
                            vertices[iv1 + 2] = newV22;
                            vertices[iv1 + 3] = v23;


                            addQuad(triangles, iv0, it0);
                            addQuad(triangles, iv1, it1);

                            // Each half of the U-turn gets its own single-piece atlas cell.
                            applyCornerUVs(uvs, iv0, (int) edge1.cornerPart1);
                            applyCornerUVs(uvs, iv1, (int) edge1.cornerPart2);

                            if (generateNormals)
                            {
                                applyCornerNormals(normals, iv0, edge0, edge1);
                                applyCornerNormals(normals, iv1, edge0, edge1);
                            }

                            applyCornerOutside(mesh, iv0, edge1.cornerIsOutside);
                            applyCornerOutside(mesh, iv1, edge1.cornerIsOutside);


#if SWING_DEBUG_CORNER_COLORS
                            // debug colors
                            if( colors == null ) colors = mesh.resizeAndClearColors(vertexCount, Color.white);
                            Color c = Color.magenta;
                            colors[iv0] = c;
                            colors[iv0 + 1] = c;
                            colors[iv0 + 2] = c;
                            colors[iv0 + 3] = c;
                            colors[iv1] = c;
                            colors[iv1 + 1] = c;
                            colors[iv1 + 2] = c;
                            colors[iv1 + 3] = c;
#endif

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Emboss, fade and weights all mark the same outer vertices: 1, 2 and 3 at an outside
        /// corner, and only 2 at an inside one.
        /// </summary>
        private void applyCornerOutside(MeshData data, int iv, bool cornerIsOutside)
        {
            applyCornerEmboss(data.vertices, iv, cornerIsOutside, emboss);
            if( fadeOutColor ) applyCornerFadeOut(data.colors, iv, cornerIsOutside);
            if( generateWeights ) applyCornerWeights(data.uv2s, iv, cornerIsOutside);
        }

        /// <summary>
        /// Triangles 0-1-2 and 2-3-0. Changing the vertex order flips the winding.
        /// </summary>
        private static void addQuad(int[] triangles, int iv, int it)
        {
            triangles[it] = iv;
            triangles[it + 1] = iv + 1;
            triangles[it + 2] = iv + 2;
            triangles[it + 3] = iv + 2;
            triangles[it + 4] = iv + 3;
            triangles[it + 5] = iv;
        }

        /// <summary>
        /// Indexed by SidePart ordinal. x is the V of the inner row and y the V of the outer row.
        /// </summary>
        static readonly Vector2[] sideAtlas = new Vector2[] {
            new Vector2( 0.875f, 1.000f ),
            new Vector2( 0.750f, 0.875f ),
            new Vector2( 0.625f, 0.750f ),
            new Vector2( 0.500f, 0.625f )
        };

        /// <summary>
        /// Selects which quad vertex receives the atlas cell's (xMin, yMin).
        /// </summary>
        public enum CornerRotation {
            Degree0,
            Degree90,
            Degree180,
            Degree270
        }

        /// <summary>
        /// Indexed by CornerPart ordinal and parallel to cornerRotation. Colinear has no row
        /// because it never adds a quad.
        /// </summary>
        public static readonly Rect[] cornerAtlas = new Rect[] {
            new Rect( 0.0f, 0.875f, 1.0f, 0.125f ), // TopToBottom
            new Rect( 0.0f, 0.750f, 1.0f, 0.125f ), // RightToLeft
            new Rect( 0.0f, 0.625f, 1.0f, 0.125f ), // LeftToRight
            new Rect( 0.0f, 0.500f, 1.0f, 0.125f ), // BottomToTop
            new Rect( 0.0f, 0.375f, 0.5f, 0.125f ), // LeftTop
            new Rect( 0.5f, 0.375f, 0.5f, 0.125f ),
            new Rect( 0.0f, 0.250f, 0.5f, 0.125f ), // LeftTopInv
            new Rect( 0.5f, 0.250f, 0.5f, 0.125f ), // RightTopInv 
            new Rect( 0.0f, 0.125f, 0.5f, 0.125f ), // LeftBotInv
            new Rect( 0.5f, 0.125f, 0.5f, 0.125f ), // RightBotInv 
            new Rect( 0.0f, 0.000f, 0.5f, 0.125f ), // LeftBot
            new Rect( 0.5f, 0.000f, 0.5f, 0.125f ) // RightBot
        };

        public static readonly CornerRotation[] cornerRotation = new CornerRotation[]
        {
            CornerRotation.Degree0,  
            CornerRotation.Degree0,
            CornerRotation.Degree0,  
            CornerRotation.Degree0,
            CornerRotation.Degree90,  
            CornerRotation.Degree0,
            CornerRotation.Degree90,  
            CornerRotation.Degree0,
            CornerRotation.Degree180,  
            CornerRotation.Degree270,
            CornerRotation.Degree180,  
            CornerRotation.Degree270
        };

        /// <summary>
        /// Each 90° step moves the (xMin, yMin) corner one vertex along. For example, Degree90 puts
        /// it on vertex 1 and (xMax, yMin) on vertex 0.
        /// </summary>
        static void applyCornerUVs(Vector2[] uvs, int iv, int cornerPart)
        {
            Rect range = cornerAtlas[cornerPart];
            switch (cornerRotation[cornerPart]) {
                case CornerRotation.Degree0:
                    uvs[iv] = new Vector2(range.xMin, range.yMin);
                    uvs[iv + 1] = new Vector2(range.xMin, range.yMax);
                    uvs[iv + 2] = new Vector2(range.xMax, range.yMax);
                    uvs[iv + 3] = new Vector2(range.xMax, range.yMin);
                    break;
                case CornerRotation.Degree90:
                    uvs[iv + 1] = new Vector2(range.xMin, range.yMin);
                    uvs[iv + 2] = new Vector2(range.xMin, range.yMax);
                    uvs[iv + 3] = new Vector2(range.xMax, range.yMax);
                    uvs[iv] = new Vector2(range.xMax, range.yMin);
                    break;
                case CornerRotation.Degree180:
                    uvs[iv + 2] = new Vector2(range.xMin, range.yMin);
                    uvs[iv + 3] = new Vector2(range.xMin, range.yMax);
                    uvs[iv] = new Vector2(range.xMax, range.yMax);
                    uvs[iv + 1] = new Vector2(range.xMax, range.yMin);
                    break;
                case CornerRotation.Degree270:
                    uvs[iv + 3] = new Vector2(range.xMin, range.yMin);
                    uvs[iv] = new Vector2(range.xMin, range.yMax);
                    uvs[iv + 1] = new Vector2(range.xMax, range.yMax);
                    uvs[iv + 2] = new Vector2(range.xMax, range.yMin);
                    break;
            }
        }

        /// <summary>
        /// Vertices 1 and 3 lie on the neighbouring strips, so they take those strips' normals and
        /// the shading stays continuous.
        /// </summary>
        static void applyCornerNormals(Vector3[] normals, int iv, Edge e0, Edge e1)
        {
            normals[iv] = e1.cornerNormal;
            normals[iv + 1] = e0.normal;
            normals[iv + 2] = e1.cornerNormal;
            normals[iv + 3] = e1.normal;
        }

        static void applyCornerEmboss(Vector3[] vertices, int iv, bool cornerIsOutside, float emboss) {
            if (cornerIsOutside) {
                vertices[iv + 1].z = emboss;
                vertices[iv + 2].z = emboss;
                vertices[iv + 3].z = emboss;
            }
            else {
                vertices[iv + 2].z = emboss;
            }
        }

        static void applyCornerFadeOut(Color32[] colors, int iv, bool cornerIsOutside)
        {
            if (cornerIsOutside)
            {
                colors[iv + 1].a = 0;
                colors[iv + 2].a = 0;
                colors[iv + 3].a = 0;
            }
            else
            {
                colors[iv + 2].a = 0;
            }
        }

        static void applyCornerWeights(Vector2[] uv2s, int iv, bool cornerIsOutside)
        {
            if (cornerIsOutside)
            {
                uv2s[iv + 1].x = 1;
                uv2s[iv + 2].x = 1;
                uv2s[iv + 3].x = 1;
            }
            else
            {
                uv2s[iv + 2].x = 1;
            }
        }
    }
}
