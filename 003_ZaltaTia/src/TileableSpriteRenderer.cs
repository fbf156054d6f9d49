/*
 * Builds a flat textured strip along local x, length long, centred on y = 0, whose width changes
 * linearly from width0 to width1. Along its length the strip is cut into fade-in, middle and
 * fade-out segments whose vertex alpha rises, stays at 1 and falls; across its width each column
 * has a fade band at each edge. Fade regions are tessellated fadeTessellationMultiplier times more
 * finely. U advances by each column's length over its width so the texture tiles without
 * stretching, and LateUpdate scrolls it through the material offset or by rebuilding.
 */
using System.Collections.Generic;
using Swing.PatchAnimation;
using UnityEngine;
using Swing;
using Swing.Geometry;

namespace ZaltaTia
{
    public abstract class TileableSpriteRenderer : ProceduralMeshComponent
    {
        /// <summary>
        /// Span, end widths and alphas, column count, rows split into edge bands yCount0 and
        /// yCount2 and body yCount1, and where the segment's vertices and triangles start in the
        /// shared arrays.
        /// </summary>
        struct Segment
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

            public int yCount0;
            public int yCount1;
            public int yCount2;

            public int ivOffset;
            public int itOffset;
        }

        [ColorAlpha]
        public Color color = Color.white;

        public float length = 1f;

        public float width0 = 1f;

        public float width1 = 1f;

        [ValidatorRange(0.01f, float.PositiveInfinity)]
        public float tessellationLength = 1f;

        [ValidatorRange(0.01f, float.PositiveInfinity)]
        public float tessellationWidth = 1f;

        const int fadeTessellationMultiplier = 4;

        [ValidatorRange(0, float.PositiveInfinity)]
        public float fadeInLength;

        [ValidatorRange(0, float.PositiveInfinity)]
        public float fadeOutLength;

        [ValidatorRange(0, float.PositiveInfinity)]
        public float fadeInWidth;

        [ValidatorRange(0, float.PositiveInfinity)]
        public float fadeOutWidth;

        public float uvScroll;

        public float textureRatio = 1f;

        float uvOffset;

        readonly List<Segment> segments = new List<Segment>();
        readonly MeshData mesh = new MeshData();

        public bool scrollOnGPU = true;

        protected override void buildMesh(Mesh _mesh)
        {
            segments.Clear();

            int vertexCount = 0;
            int triCount = 0;
            float curDist = 0;
            float curWidth = width0;
            
            // Each call appends the next segment after the previous one, carrying curDist and
            // curWidth forward so neighbouring segments meet at the same width, and reserves its
            // own vertex and triangle range.
            addSegmentDelegate addSegment = (_length, _startAlpha, _endAlpha, _xCountMultiplier) =>
            {
                Segment segment = new Segment();
                segment.startDist = curDist;
                curDist += _length;
                segment.endDist = curDist;
                segment.length = segment.endDist - segment.startDist;
                segment.startWidth = curWidth;
                curWidth = Math2d.lerp(width0, width1, segment.endDist / this.length);
                segment.endWidth = curWidth;
                // Example: a fade-in segment 2 long with tessellationLength 1 gets roundOrOne(2) *
                // 4 columns.
                segment.xCount = (int)Math2d.roundOrOne(segment.length / tessellationLength) * _xCountMultiplier;

                // Body rows are counted from the wider end's width minus both fade bands.
                float minWidth = Mathf.Max(segment.startWidth, segment.endWidth) - fadeInWidth - fadeOutWidth;

                segment.yCount0 = fadeInWidth > 0 ? (int)Math2d.roundOrOne(fadeInWidth / tessellationWidth) * fadeTessellationMultiplier : 0;
                segment.yCount1 = (int)Math2d.roundOrOne(minWidth / tessellationWidth);
                segment.yCount2 = fadeOutWidth > 0 ? (int)Math2d.roundOrOne(fadeOutWidth / tessellationWidth) * fadeTessellationMultiplier : 0;

                segment.yCount = segment.yCount0 + segment.yCount1 + segment.yCount2;

                segment.ivOffset = vertexCount;
                segment.itOffset = triCount;

                vertexCount += Patch.getVertexCount(segment.xCount, segment.yCount);
                triCount += Patch.getTriangleCount(segment.xCount, segment.yCount);

                segment.startAlpha = _startAlpha;
                segment.endAlpha = _endAlpha;

                segments.Add(segment);
            };

            // Example: length 10 with fades 2 and 3 gives segments 2, 5 and 3; length 4 with the
            // same fades gets no middle segment and scales the fades by 4 / 5 to 1.6 and 2.4, so
            // they still sum to length.
            bool isTwoSegment = length > fadeInLength + fadeOutLength;
            float totalFadeLength = fadeInLength + fadeOutLength;
            float totalFadeScale = isTwoSegment ? 1 : length / totalFadeLength;
            
            if (fadeInLength > 0)
                addSegment(fadeInLength * totalFadeScale, 0, 1, fadeTessellationMultiplier);
 
            if (isTwoSegment)
                addSegment(length - fadeInLength - fadeOutLength, 1, 1, 1);

            if (fadeOutLength > 0)
                addSegment(fadeOutLength * totalFadeScale, 1, 0, fadeTessellationMultiplier);
            
            mesh.resizeVertices(vertexCount);
            mesh.resizeUVs(vertexCount);
            mesh.resizeColors(vertexCount);
            mesh.resizeTriangles(triCount);

            float uvX = uvOffset;

            for (int segmentI = 0, segmentCount = segments.Count; segmentI < segmentCount; segmentI++)
            {
                Segment segment = segments[segmentI];

                BezierPatch43.computeTriangles(segment.xCount, segment.yCount, mesh.triangles, segment.ivOffset, segment.itOffset);

                float dUOverTexture = 1f / segment.xCount;
                float uvXDelta = 0;

                for (int xI = 0; xI <= segment.xCount; xI++)
                {
                    float xAlpha = xI * dUOverTexture;

                    float x = Math2d.lerp(segment.startDist, segment.endDist, xAlpha);
                    float width = Math2d.lerp(segment.startWidth, segment.endWidth, xAlpha);
                    float alpha = Math2d.lerp(segment.startAlpha, segment.endAlpha, xAlpha);

                    // Vertices are stored column by column, yCount + 1 per column, from the
                    // segment's ivOffset.
                    int iv0 = xI * (segment.yCount + 1) + segment.ivOffset;

                    // Local half width, hiding the width0 field inside this loop.
                    float width0 = width * 0.5f;

                    float y0 = -width0;
                    float uvY0 = 0;
                    float alpha0 = alpha;

                    float y1 = -1;
                    float uvY1 = -1;
                    float alpha1 = -1;

                    // Writes one band of _yCount + 1 vertices from the start values to the end
                    // values, then makes the end the next band's start; advancing iv0 by only
                    // _yCount shares the boundary vertex, so the three bands fill exactly yCount +
                    // 1 vertices.
                    var yBlock = new appendYDelegate(_yCount =>
                    {
                        float yDelta = 1f / _yCount;

                        for (int yI = 0; yI <= _yCount; yI++)
                        {
                            float yDeltaI = yI * yDelta;

                            int iv = yI + iv0;

                            mesh.vertices[iv] = new Vector3(x, Math2d.lerp(y0, y1, yDeltaI));
                            mesh.uvs[iv] = new Vector2(uvX, Math2d.lerp(uvY0, uvY1, yDeltaI));
                            mesh.colors[iv] = new Color(1, 1, 1, Math2d.lerp(alpha0, alpha1, yDeltaI));
                        }

                        iv0 += _yCount;

                        y0 = y1;
                        uvY0 = uvY1;
                        alpha0 = alpha1;
                    });

                    // yCount0
                    if (segment.yCount0 > 0)
                    {
                        y1 = -width0 + fadeInWidth;
                        uvY1 = Math2d.inverseLerp(-width0, width0, y1);
                        alpha1 = alpha;
                        // The outer edge starts transparent and rises to the column's alpha at the
                        // band's inner side.
                        alpha0 = 0;

                        yBlock(segment.yCount0);
                    }

                    // yCount1
                    y1 = width0 - fadeOutWidth;
                    // V runs 0 to 1 across the full width, so inner band edges map by their
                    // position between -width0 and width0.
                    uvY1 = Math2d.inverseLerp(-width0, width0, y1);
                    alpha1 = alpha;
                    yBlock(segment.yCount1);

                    // yCount2
                    if (segment.yCount2 > 0)
                    {
                        y1 = width0;
                        uvY1 = 1;
                        alpha1 = 0;

                        yBlock(segment.yCount2);
                    }

                    // Column step length / xCount divided by the width at the step's midpoint;
                    // example: length 4, xCount 4 and constant width 1 give a U step of 1, and
                    // width 2 gives 0.5.
                    uvXDelta = segment.length / (segment.startWidth * segment.xCount + (segment.endWidth - segment.startWidth) * (xI + 0.5f));

                    uvX += uvXDelta * textureRatio;
                }

                // The last column added one step too many; undoing it gives the next segment's
                // first column, which sits at the same x, the same U.
                uvX -= uvXDelta * textureRatio;
            }

            mesh.apply(_mesh, true);
        }

        delegate void addSegmentDelegate(float _length, float _startAlpha, float _endAlpha, int _xCountMultiplier);

        delegate void appendYDelegate(int _yCount);

        protected override void LateUpdate()
        {
            base.LateUpdate();

            // Scrolls by uvScroll units per second; the offset goes to the material, or into the U
            // values by rebuilding the mesh every frame.
            uvOffset -= uvScroll * Time.deltaTime;

            if (scrollOnGPU)
            {
                meshRenderer.setMainTextureOffsetX(uvOffset);
            }
            else
            {
                buildMesh();
            }

            meshRenderer.setColor(color);
        }
    }
}
