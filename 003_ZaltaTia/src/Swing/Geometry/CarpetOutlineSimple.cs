/*
 * Builds a flat outline mesh as one two-row strip per run of consecutive closed edges.
 * buildOutline first splits the range into runs at open edges and counts edges, then sizes the
 * buffers with initMesh. For each run it writes an inner and an outer vertex per edge plus one
 * closing pair from the following edge, and one quad per edge between neighbouring pairs. U
 * follows the run's length snapped by UVUtility.snapUV, V goes from uvY0 inside to uvY1 outside,
 * and the outer row is raised to emboss.
 */
using System.Collections.Generic;
using ZaltaTia;
using UnityEngine;

namespace Swing.Geometry
{
    /**
     * <summary>Only used for the old flat hero and monster carpets.</summary>
     */
    public abstract class CarpetOutlineSimple : CarpetOutline
    {
        /**
         * <summary>Fade out color the first and the last outside vertices.</summary>
         */
        public bool fadeOutColorExtremity;
        /// <summary>
        /// Reused between builds; cleared at the start of each buildOutline.
        /// </summary>
        private readonly List<EdgeStrip> strips = new List<EdgeStrip>();
        public float uvY0 = 0.0f;
        public float uvY1 = 1.0f;

        protected override bool needsColors { get { return fadeOutColor || fadeOutColorExtremity; } }

        protected override void buildOutline(int _min, int _max, Mesh _mesh)
        {
            strips.Clear();
            int edgeCount = 0;
            EdgeStrip strip = new EdgeStrip { length = 0, min = _min };
            int i;
            Edge edge;
            for (i = _min; i < _max; i++)
            {
                edge = edges[i];
                if (!edge.open)
                {
                    edgeCount ++;
                    strip.length += edge.length;
                }
                else
                {
                    // An open edge closes the current run only if it gathered length; max is
                    // exclusive.
                    if (strip.length > 0)
                    {
                        strip.max = i;
                        strips.Add(strip);
                    }
                    strip.length = 0;
                    strip.min = i + 1;
                }
            }
            if (strip.length > 0)
            {
                strip.max = _max;
                strips.Add(strip);
            }
            // Each run needs one vertex pair more than its edge count. Example: one run of 3 edges
            // gives 8 vertices and 18 indices.
            int vertexCount = edgeCount*2 + strips.Count*2;
            int triangleCount = edgeCount*6;
            initMesh(vertexCount, triangleCount);
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;
            Vector2[] uvs = mesh.uvs;
            Color32[] colors = mesh.colors;
            Vector3[] normals = mesh.normals;
            Vector2[] uv2s = mesh.uv2s;
            int iv = 0;
            int it = 0;
            for (int j = 0; j < strips.Count; j++)
            {
                strip = strips[j];
                int edgeCountStrip = strip.max - strip.min;

                float uvLength = UVUtility.snapUV(strip.length*oneOverTileLength, tileSnap);
                float uvFactor = uvLength/strip.length;
                float uvX = 0;
                // k reaches edgeCountStrip inclusive, so the last pair comes from
                // edges[strip.max], the start of the edge after the run.
                for (int k = 0; k <= edgeCountStrip; k++)
                {
                    Edge edge1 = edges[strip.min + k];
                    int iv1 = (iv + k) * 2;
                    vertices[iv1] = edge1.p0;
                    vertices[iv1 + 1] = edge1.p1.z(emboss);
                    uvs[iv1] = new Vector2(uvX, uvY0);
                    uvs[iv1 + 1] = new Vector2(uvX, uvY1);
                    // Uses the plain edge length, scaled so the run ends at the snapped uvLength.
                    uvX += edge1.length*uvFactor;
                    if (generateNormals)
                    {
                        normals[iv1] = edge1.cornerNormal;
                        normals[iv1 + 1] = edge1.cornerNormal;
                    }
                    if( fadeOutColor ) {
                        colors[iv1 + 1].a = 0;
                    }
                    if (generateWeights)
                    {
                        uv2s[iv1 + 1].x = 1;
                    }
                }
                for (int l = 0; l < edgeCountStrip; l++)
                {
                    int iv1 = (iv + l) * 2;
                    int it1 = (it + l) * 6;
                    // Quad between pair k and pair k+1: inner, outer, next outer, then next outer,
                    // next inner, inner.
                    triangles[it1] = iv1;
                    triangles[it1 + 1] = iv1 + 1;
                    triangles[it1 + 2] = iv1 + 3;
                    triangles[it1 + 3] = iv1 + 3;
                    triangles[it1 + 4] = iv1 + 2;
                    triangles[it1 + 5] = iv1;
                }
                if (fadeOutColorExtremity)
                {
                    int iva = iv * 2;
                    int ivb = (iv + edgeCountStrip) * 2;

                    colors[iva].a = 0;
                    colors[iva + 1].a = 0;

                    colors[ivb].a = 0;
                    colors[ivb + 1].a = 0;
                }
                // iv counts vertex pairs and it counts quads.
                iv += edgeCountStrip + 1;
                it += edgeCountStrip;
            }
        }

        struct EdgeStrip
        {
            public int min;
            public int max;
            public float length;
        }
    }
}
