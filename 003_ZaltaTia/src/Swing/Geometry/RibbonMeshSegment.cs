/*
 * Builds one stretch of a ribbon mesh, between two distances along a Ribbon, as a grid of vertices
 * written into shared MeshData arrays at caller-given offsets. preBuild turns the segment length
 * and the tessellation settings into a column count, a vertex count and an index count, so it must
 * run before buildMesh, which reads that column count. buildMesh samples the ribbon once per
 * column, then fills that column's positions, UVs, normals and tangents, then colors and secondary
 * UVs per column. It finishes with the triangle indices, which link each column to the next.
 */
using ZaltaTia;
using UnityEngine;

namespace Swing.Geometry
{
    public struct RibbonMeshSegment
    {
        /// <summary>
        /// Distances along the ribbon that bound this segment; length is their difference.
        /// </summary>
        public float startDist;
        public float endDist;
        public RibbonUV uv;
        public float uvDistOffset;
        public Color32 startColor;
        public Color32 endColor;
        public FloatRange extrusionWidthMultiplier;
        public float extrusionRatio;
        public float backfaceSign;
        public float tweenAmplitude;
        public float tweenSpeed;
        public float tweenPhase;
        public float zOffset;
        public RibbonMeshParams data;

        public float length { get { return endDist - startDist; } }

        /// <summary>
        /// Filled once by the static constructor. Fields it does not set, such as the distances,
        /// zOffset, uv and data, keep their zero defaults. Because this is a struct, getDefault
        /// hands back a copy.
        /// </summary>
        private static readonly RibbonMeshSegment s_default;

        static RibbonMeshSegment()
        {
            s_default.startColor = (Color32)Color.white;
            s_default.endColor = (Color32)Color.white;
            s_default.extrusionWidthMultiplier = (FloatRange)1f;
            s_default.extrusionRatio = 1f;
            s_default.backfaceSign = 1f;
            s_default.tweenAmplitude = 1f;
            s_default.tweenSpeed = 1f;
            s_default.tweenPhase = 0f;
        }

        public static RibbonMeshSegment getDefault()
        {
            return s_default;
        }

        /// <summary>
        /// Number of quad columns along the segment, set by preBuild and read by buildMesh.
        /// </summary>
        int tessellationX { get; set; }
        public int vertexCount { get; private set; }
        public int triangleCount { get; private set; }

        public void preBuild()
        {
            // Example: length 10, tessellationLength 3 and tessellationY 2 give ceil(3.33) = 4
            // columns, so vertexCount = 5 * 3 = 15 and triangleCount = 4 * 2 * 6 = 48.
            // triangleCount counts indices, six per quad. A zero or negative length gives 0
            // columns and empty counts.
            tessellationX = Mathf.CeilToInt(length / data.tessellationLength);
            if (tessellationX > 0)
            {
                vertexCount = (tessellationX + 1) * (data.tessellationY + 1);
                triangleCount = tessellationX * data.tessellationY * 6;
            }
            else
            {
                vertexCount = triangleCount = 0;
            }
        }

        public void buildMesh(Ribbon _ribbon, MeshData _mesh, int _vertexOffset, int _triangleOffset)
        {
            var vertices = _mesh.vertices;
            var uvs = _mesh.uvs;
            var normals = _mesh.normals;
            var tangents = _mesh.tangents;
            var colors = _mesh.colors;

            var tesY = data.tessellationY;
            var vertColumns = tesY + 1;
            // Step fractions: tx = x * tex runs from 0 to 1 across the columns, and y * tey runs
            // from 0 to 1 across the rows of a column.
            var tex = 1.0f / tessellationX;
            var tey = 1.0f / tesY;

            // A width range scaled by the base width, the ratio and backfaceSign. Its lerp(tx)
            // later gives the width at each column, so a segment can taper; a sign of -1 mirrors
            // the rows across the centre line.
            var extrusionWidth = extrusionWidthMultiplier * (data.extrusionWidth * extrusionRatio * backfaceSign);
            var extrusionOffset = data.extrusionOffset;

            var use3dNormals = data.use3dNormals;
            var normalsMode = data.normalsMode;
            var scaleNormals = data.scaleNormals;

            var tangentsMode = data.tangentsMode;
            var scaleTangents = data.scaleTangents;

            var extrusionProfile = RibbonExtrusionProfile.sample(data.extrusionProfile, vertColumns, tey, extrusionRatio);
            // Sampled only when the mesh has a color array, so the alpha pass below can rely on it
            // being null otherwise.
            var yAlphaProfile = colors != null ? RibbonAlphaProfile.sample(data.yAlphaProfile, vertColumns, tey, extrusionRatio) : null;

            var texcoordVMin = uv.v0;
            var texcoordVShift = uv.height * tey;

            for (int x = 0; x <= tessellationX; ++x)
            {
                var tx = x * tex;

                var dist = Math2d.lerp(startDist, endDist, tx);
                // Each column samples the baked ribbon at an evenly spaced distance; the node
                // supplies position, frame vectors, scale and its own uv distance.
                var node = _ribbon.atDistanceBaked(dist, uvDistOffset, use3dNormals);
                var scale = node.scale;
                var nodePos = node.pos;
                var baseNormal = node.up;

                var normal = baseNormal * scale;
                var binormal = node.forward * scale;

                var currentExtrWidth = extrusionWidth.lerp(tx);
                // The first row sits half the current width below the centre line, shifted by
                // extrusionOffset along the normal. Example: width 2, offset 0 and tesY 2 place
                // the rows at -1, 0 and +1 along the normal.
                var vertOffset = nodePos + normal * (extrusionOffset - currentExtrWidth * 0.5f);

                var texcoordU = uv.getU(node.uvDist);

                // Vertices are stored column by column, vertColumns per column, starting at
                // _vertexOffset.
                var vertexLine = _vertexOffset + x * vertColumns;
                for (int y = 0; y <= tesY; ++y)
                {
                    var vPos = vertOffset + normal * (currentExtrWidth * y * tey);
                    // The sampled extrusion profile pushes each row back against the node's
                    // forward direction.
                    vPos -= binormal * extrusionProfile[y];
                    vPos.z += zOffset;

                    vertices[vertexLine + y] = vPos;
                    uvs[vertexLine + y] = new Vector2(
                             texcoordU,
                             texcoordVMin + texcoordVShift * y
                );
                }

                // Any normals mode not listed leaves this column's normals unwritten.
                switch (normalsMode)
                {
                    case RibbonNormalsMode.ScaledFromCenter:
                        var scaledScale = scaleNormals ? normal : baseNormal;
                        for (int vy = 0; vy <= tesY; ++vy)
                        {
                            var tex2 = vy * tey;
                            // Runs from -0.5 times the normal on the first row, through zero at
                            // the middle, to +0.5 on the last row.
                            normals[vertexLine + vy] = scaledScale * (tex2 - 0.5f);
                        }
                        break;
                    case RibbonNormalsMode.NormalizedAlongTexcoordV:
                        var normScale = scaleNormals ? normal : baseNormal;
                        for (int vy = 0; vy <= tesY; ++vy)
                        {
                            normals[vertexLine + vy] = normScale;
                        }
                        break;
                    case RibbonNormalsMode.NormalizedFrom2dCenterXY_WeightZ:
                        var norm2dScale = scaleNormals ? normal : baseNormal;
                        for (int vy = 0; vy <= tesY; ++vy)
                        {
                            var tex2 = vy * tey;
                            // The xy part flips sign across the middle row, and a row exactly at
                            // 0.5 gets the negated normal. z is 1 at both edges and 0 at the
                            // centre.
                            var norm = tex2 > 0.5f ? norm2dScale : -norm2dScale;
                            norm.z = Mathf.Abs(Mathf.Lerp(-1f, 1f, tex2));
                            normals[vertexLine + vy] = norm;
                        }
                        break;
                }

                // The tangent channel carries tween data rather than a surface tangent: xy is a
                // direction scaled by tweenAmplitude, z is tweenSpeed and w is tweenPhase, shared
                // by the whole column.
                switch (tangentsMode)
                {
                    case RibbonTangentsMode.TweenNormal:
                        {
                            var tangentU = scaleTangents ? normal : baseNormal;
                            var tween = new Vector4(tangentU.x * tweenAmplitude, tangentU.y * tweenAmplitude, tweenSpeed, tweenPhase);
                            for (int vy = 0; vy <= tesY; ++vy)
                            {
                                tangents[vertexLine + vy] = tween;
                            }
                        }
                        break;
                    case RibbonTangentsMode.TweenTangent:
                        {
                            var tangentU = scaleTangents ? node.right * scale : node.right;
                            var tween = new Vector4(tangentU.x * tweenAmplitude, tangentU.y * tweenAmplitude, tweenSpeed, tweenPhase);
                            for (int vy = 0; vy <= tesY; ++vy)
                            {
                                tangents[vertexLine + vy] = tween;
                            }
                        }
                        break;
                    case RibbonTangentsMode.TweenNode:
                        {
                            var tweenNode = _ribbon.tweenNodes[node.edgeIndex];
                            // The tween node's bezier, evaluated at the node's edge parameter,
                            // gives four values. x and y weight the normal and right vectors into
                            // a direction, while z and w are passed through unchanged.
                            var bakePos = tweenNode.bezier.getPos(node.edgeT);
                            Vector2 local = scaleTangents ? normal : baseNormal;
                            Vector2 localZ = scaleTangents ? node.right * scale : node.right;
                            var tangentDir = local * bakePos.x + localZ * bakePos.y;
                            var tween = new Vector4(tangentDir.x, tangentDir.y, bakePos.z, bakePos.w);
                            for (int vy = 0; vy <= tesY; ++vy)
                            {
                                tangents[vertexLine + vy] = tween;
                            }
                        }
                        break;
                }
            }

            if (colors != null)
            {
                if (yAlphaProfile != null)
                {
                    for (int vx = 0; vx <= tessellationX; ++vx)
                    {
                        var vertexLine = _vertexOffset + vx * vertColumns;
                        // Colors are interpolated without clamping from startColor to endColor
                        // along the segment; when an alpha profile exists, each row's alpha is
                        // also multiplied by its sampled value.
                        var horColor = Color32.LerpUnclamped(startColor, endColor, vx * tex);

                        for (int vy = 0; vy <= tesY; ++vy)
                        {
                            colors[vertexLine + vy] = horColor.multA(yAlphaProfile[vy]);
                        }
                    }
                }
                else
                {
                    for (int vx = 0; vx <= tessellationX; ++vx)
                    {
                        var vertexLine = _vertexOffset + vx * vertColumns;
                        var horColor = Color32.LerpUnclamped(startColor, endColor, vx * tex);

                        for (int vy = 0; vy <= tesY; ++vy)
                        {
                            colors[vertexLine + vy] = horColor;
                        }
                    }
                }
            }

            var uv2s = _mesh.uv2s;
            if (uv2s != null)
            {
                // Each column's uv2 stores its absolute distance along the ribbon and that
                // distance as a fraction of the ribbon's total length.
                var backDist = 1f / _ribbon.totalLength;
                for (int vx = 0; vx <= tessellationX; ++vx)
                {
                    var vertexLine = _vertexOffset + vx * vertColumns;
                    var dist = Math2d.lerp(startDist, endDist, vx * tex);
                    for (int vy = 0; vy <= tesY; ++vy)
                    {
                        uv2s[vertexLine + vy] = new Vector2(dist, dist * backDist);
                    }
                }
            }

            // Each quad between column tx and tx+1 and rows ty and ty+1 becomes two triangles.
            // Example: vertColumns 3 and vi 0 give indices 0,1,4 and 0,4,3.
            var triangles = _mesh.triangles;
            for (int tx = 0; tx < tessellationX; ++tx)
            {
                var vertexLine = _vertexOffset + tx * vertColumns;
                var triangleLine = _triangleOffset + tx * tesY * 6;

                for (int ty = 0; ty < tesY; ++ty)
                {
                    var vi = vertexLine + ty;
                    var ti = triangleLine + ty * 6;

                    triangles[ti + 0] = vi;
                    triangles[ti + 1] = vi + 1;
                    triangles[ti + 2] = vi + vertColumns + 1;
                    triangles[ti + 3] = vi;
                    triangles[ti + 4] = vi + vertColumns + 1;
                    triangles[ti + 5] = vi + vertColumns;
                }
            }
        }
    }
}
