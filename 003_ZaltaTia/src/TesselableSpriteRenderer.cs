/*
 * Builds a flat square grid mesh with sides of length width, centred on the origin, with optional
 * height along z taken from a radial bump curve. buildMesh first records segments along x and sums
 * their vertex and triangle counts. It then sizes the reused MeshData once and fills each
 * segment's slice: triangles from BezierPatch43, then one column of vertices per x step. Only one
 * segment is added, spanning the full width with alpha 1. Each segment records its own vertex and
 * triangle offsets into the shared arrays.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Swing.PatchAnimation;
using UnityEngine;
using Swing;
using Swing.Geometry;

namespace ZaltaTia
{
    public abstract class TesselableSpriteRenderer : ProceduralMeshComponent
    {
        #region Structs

        /// <summary>
        /// One strip of the grid: its span along x, width and alpha at each end, grid cell counts,
        /// and where its vertices and triangles start in the shared arrays.
        /// </summary>
        private struct Segment
        {
            public float startDist;
            public float endDist;
            public float length;

            public float startWidth;
            public float endWidth;

            public float startAlpha;
            public float endAlpha;

            public int xCount;
            public int yCount;

            public int ivOffset;
            public int itOffset;
        }

        #endregion

        #region Delegates

        private delegate void addSegmentDelegate(float _length, float _startAlpha, float _endAlpha, int _xCountMultiplier);

        private delegate void appendYDelegate(int _yCount);

        #endregion

        #region Configuration fields

        [ColorAlpha]
        public Color color = Color.white;

        public float width = 1f;

        [ValidatorRange(0.01f, float.PositiveInfinity)]
        public float tessellationWidth = 1;

        public bool useHalfProfileBump;
        [DependsOn(nameof(useHalfProfileBump))]
        public AnimationCurve halfProfileBump;
        [DependsOn(nameof(useHalfProfileBump))]
        public float halfProfileBumpScale = 1f;

        #endregion

        #region Private fields

        private readonly List<Segment> segments = new List<Segment>();

        /// <summary>
        /// Kept across builds and resized each time to the counts summed in the first pass.
        /// </summary>
        private readonly MeshData mesh = new MeshData();

        #endregion

        #region Protected methods

        protected override void buildMesh(Mesh _mesh)
        {
            #region Generation data

            float totalDist = width;

            // Cleared on every build so rebuilds do not pile up segments.
            this.segments.Clear();

            int vertexCount = 0;
            int triCount = 0;
            float curDist = 0f;
            float curWidth = width;

            float tessellationLength = tessellationWidth;

            #endregion

            #region Basic method definitions

            // Appends a segment that starts where the previous one ended, then advances curDist,
            // vertexCount and triCount, so each segment's offsets are the running totals before
            // it. Example: width 3 with tessellationWidth 1 passes 3 to Math2d.roundOrOne for both
            // xCount and yCount.
            addSegmentDelegate addSegment = delegate (float _length, float _startAlpha, float _endAlpha, int _xCountMultiplier)
            {
                Segment segment;

                segment.startDist = curDist;
                curDist += _length;

                segment.endDist = curDist;
                segment.length = segment.endDist - segment.startDist;

                segment.startWidth = curWidth;
                segment.endWidth = curWidth;

                segment.xCount = (int)Math2d.roundOrOne(segment.length / tessellationLength) * _xCountMultiplier;

                float maxWidth = Mathf.Max(segment.startWidth, segment.endWidth);
                segment.yCount = (int)Math2d.roundOrOne(maxWidth / tessellationWidth);

                segment.ivOffset = vertexCount;
                segment.itOffset = triCount;

                vertexCount += Patch.getVertexCount(segment.xCount, segment.yCount);
                triCount += Patch.getTriangleCount(segment.xCount, segment.yCount);

                segment.startAlpha = _startAlpha;
                segment.endAlpha = _endAlpha;

                this.segments.Add(segment);
            };

            #endregion

            #region Generate bands

            // Start
            addSegment(totalDist, 1f, 1f, 1);

            #endregion

            #region Generate mesh

            this.mesh.resizeVertices(vertexCount);
            this.mesh.resizeUVs(vertexCount);
            this.mesh.resizeColors(vertexCount);
            this.mesh.resizeTriangles(triCount);

            int count = this.segments.Count;
            for (int isg = 0; isg < count; isg++)
            {
                Segment segment = this.segments[isg];

                BezierPatch43.computeTriangles(segment.xCount, segment.yCount, this.mesh.triangles, segment.ivOffset, segment.itOffset);

                float xRatio = 1f / segment.xCount;

                // Half the segment length, subtracted from x to centre the segment: with width 1,
                // x runs from -0.5 to 0.5.
                float xOffset = (segment.endDist - segment.startDist) * 0.5f;

                for (int ixCP = 0; ixCP <= segment.xCount; ixCP++)
                {
                    float xRatioLocal = ixCP * xRatio;
                    float x = Math2d.lerp(segment.startDist, segment.endDist, xRatioLocal);

                    float uvX = Math2d.lerp(0f, 1f, xRatioLocal);

                    float alpha0;
                    float alpha1;

                    alpha0 = alpha1 = Math2d.lerp(segment.startAlpha, segment.endAlpha, xRatioLocal);

                    // Vertices are laid out column by column, yCount + 1 per column, starting at
                    // the segment's offset.
                    int iv0 = ixCP * (segment.yCount + 1) + segment.ivOffset;

                    x -= xOffset;

                    float w0 = width * 0.5f;
                    float w1 = w0;

                    float y0 = -w0;
                    float y1 = w1;

                    float uvY0 = 0f;
                    // Equals inverseLerp(-w, w, w), which is 1, so V spans 0 to 1 across the
                    // width.
                    float uvY1 = Math2d.inverseLerp(-w1, w1, y1);

                    // Captures iv0, y0, uvY0 and alpha0 and moves them forward after writing, so
                    // another call in the same column would continue from the top edge; here it
                    // runs once.
                    appendYDelegate appendY = (_yCount) =>
                        {
                            float yRatio = 1f / _yCount;
                            for (int iyCP = 0; iyCP <= _yCount; iyCP++)
                            {
                                float yRatioLocal = iyCP * yRatio;
                                int iv = iyCP + iv0;

                                float uvY = Math2d.lerp(uvY0, uvY1, yRatioLocal);
                               
                                float heightBump = 0;

                            if (useHalfProfileBump) {
                                    // Distance of the UV from the texture centre: 0 in the middle
                                    // and about 0.707 at a corner, so the clamp to 1 never applies
                                    // for UVs within 0 to 1.
                                    Vector2 centeredUV = new Vector2(uvX - 0.5f, uvY - 0.5f);
                                    heightBump = halfProfileBump.Evaluate(Mathf.Clamp01(centeredUV.magnitude)) *
                                                 halfProfileBumpScale;
                                }

                                mesh.vertices[iv] = new Vector3(x, Math2d.lerp(y0, y1, yRatioLocal), heightBump);
                                mesh.uvs[iv] = new Vector2(uvX, uvY);
                                // Both alphas are equal here and the segment passes 1 and 1, so
                                // every vertex is opaque white.
                                mesh.colors[iv] = new Color(1f, 1f, 1f,
                                    Math2d.lerp(alpha0, alpha1, yRatioLocal));
                            }

                            iv0 += _yCount;

                            y0 = y1;
                            uvY0 = uvY1;

                            alpha0 = alpha1;
                        };

                    // End
                    appendY(segment.yCount);
                }
            }

            this.mesh.apply(_mesh, true);

            #endregion
        }

        #endregion
    }
}
