using System;
using UnityEngine;

namespace Swing.Geometry
{
    /// <summary>
    /// Mesh arrays built on the CPU and copied to a Mesh in one go. Arrays left null are not
    /// copied.
    /// </summary>
    public class MeshData
    {
        public Vector3[] vertices;
        public Vector2[] uvs;
        public Vector2[] uv2s;
        public Vector3[] normals;
        public Vector4[] tangents;
        public Color32[] colors;
        public int[] triangles;

        /// <summary>
        /// Sizes the vertices and uvs. With _quads, _count is a number of quads: four vertices
        /// each, taken around the quad's outline, and their two triangles filled in.
        /// </summary>
        public void init(int _count, bool _quads)
        {
            int vertexCount = _quads ? _count * 4 : _count;
            resizeVertices(vertexCount);
            resizeUVs(vertexCount);
            if (!_quads)
                return;
            resizeTriangles(_count * 6);
            for (int q = 0; q < _count; q++)
            {
                int v = q * 4, t = q * 6;
                triangles[t] = v;
                triangles[t + 1] = v + 1;
                triangles[t + 2] = v + 2;
                triangles[t + 3] = v;
                triangles[t + 4] = v + 2;
                triangles[t + 5] = v + 3;
            }
        }

        public Vector3[] resizeVertices(int _count) { Array.Resize(ref vertices, _count); return vertices; }
        public Vector2[] resizeUVs(int _count) { Array.Resize(ref uvs, _count); return uvs; }
        public Vector2[] resizeUV2s(int _count) { Array.Resize(ref uv2s, _count); return uv2s; }
        public Vector3[] resizeNormals(int _count) { Array.Resize(ref normals, _count); return normals; }
        public Vector4[] resizeTangents(int _count) { Array.Resize(ref tangents, _count); return tangents; }
        public Color32[] resizeColors(int _count) { Array.Resize(ref colors, _count); return colors; }
        public int[] resizeTriangles(int _count) { Array.Resize(ref triangles, _count); return triangles; }

        public Color32[] resizeAndClearColors(int _count, Color _color)
        {
            resizeColors(_count);
            Color32 c = _color;
            for (int i = 0; i < _count; i++)
                colors[i] = c;
            return colors;
        }

        public Vector2[] resizeAndClearUV2s(int _count)
        {
            resizeUV2s(_count);
            Array.Clear(uv2s, 0, _count);
            return uv2s;
        }

        /// <summary>
        /// Empties every array, so applying gives an empty mesh.
        /// </summary>
        public void clear()
        {
            resizeVertices(0);
            resizeUVs(0);
            resizeTriangles(0);
            uv2s = null;
            normals = null;
            tangents = null;
            colors = null;
        }

        /// <summary>
        /// Replaces _mesh's content with these arrays, then recomputes its bounds when
        /// _recalculate.
        /// </summary>
        public void apply(Mesh _mesh, bool _recalculate)
        {
            _mesh.Clear();
            _mesh.vertices = vertices;
            if (uvs != null) _mesh.uv = uvs;
            if (uv2s != null) _mesh.uv2 = uv2s;
            if (normals != null) _mesh.normals = normals;
            if (tangents != null) _mesh.tangents = tangents;
            if (colors != null) _mesh.colors32 = colors;
            if (triangles != null) _mesh.triangles = triangles;
            if (_recalculate)
                recalculate(_mesh);
        }

        public void recalculate(Mesh _mesh)
        {
            _mesh.RecalculateBounds();
        }
    }
}
