/*
 * One vertex is made per carpet edge start point. triangulate picks the winding from the signed
 * area, then repeatedly clips a convex vertex whose triangle holds no other remaining point. cross
 * serves both the convexity test and the point-in-triangle test.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.Geometry
{
    /// <summary>
    /// Fills the inside of a closed carpet: the outline polygon is cut into triangles by ear
    /// clipping, and uvs are the local positions scaled by uvScale.
    /// </summary>
    public abstract class CarpetFill : CarpetMeshComponent
    {
        public Vector2 uvScale = Vector2.one;

        protected override string newMeshName { get { return "CarpetFill"; } }

        protected override void buildMesh(Mesh _mesh)
        {
            _mesh.Clear();
            int count = carpet.edgeCount;
            // Fewer than three edges make no polygon, so the mesh is left cleared.
            if (count < 3)
                return;

            var vertices = new Vector3[count];
            var uv = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                Vector2 p = carpet.edges[i].pos;
                vertices[i] = p;
                uv[i] = new Vector2(p.x * uvScale.x, p.y * uvScale.y);
            }
            _mesh.vertices = vertices;
            _mesh.uv = uv;
            _mesh.triangles = triangulate(vertices);
            _mesh.RecalculateBounds();
        }

        static int[] triangulate(Vector3[] _points)
        {
            var indices = new List<int>(_points.Length);
            for (int i = 0; i < _points.Length; i++)
                indices.Add(i);

            // Counter-clockwise polygons have a positive area; ears are convex in that winding.
            float area = 0f;
            // Shoelace sum, twice the signed area: the unit square (0,0),(1,0),(1,1),(0,1) gives
            // 0+0+1+1 = 2, so winding is 1.
            for (int i = 0, j = _points.Length - 1; i < _points.Length; j = i++)
                area += _points[j].x * _points[i].y - _points[i].x * _points[j].y;
            float winding = area >= 0f ? 1f : -1f;

            var triangles = new List<int>((_points.Length - 2) * 3);
            // Caps the scan at n squared steps, so a polygon with no clippable ear stops instead
            // of looping, returning the triangles found so far.
            int guard = indices.Count * indices.Count;
            for (int i = 0; indices.Count > 3 && guard-- > 0; i = (i + 1) % indices.Count)
            {
                int a = indices[(i + indices.Count - 1) % indices.Count], b = indices[i], c = indices[(i + 1) % indices.Count];
                // Corners whose cross times winding is not positive (reflex or collinear) are
                // skipped, as are triangles containing another remaining point.
                if (cross(_points[a], _points[b], _points[c]) * winding <= 0f || containsAny(_points, indices, a, b, c))
                    continue;
                triangles.Add(a); triangles.Add(b); triangles.Add(c);
                indices.RemoveAt(i);
                // Steps back so the loop's increment lands on the old c, now at index i, whose
                // corner has changed.
                i = (i + indices.Count - 1) % indices.Count;
            }
            if (indices.Count == 3)
            {
                triangles.Add(indices[0]); triangles.Add(indices[1]); triangles.Add(indices[2]);
            }
            return triangles.ToArray();
        }

        static float cross(Vector3 _a, Vector3 _b, Vector3 _c)
        {
            return (_b.x - _a.x) * (_c.y - _a.y) - (_b.y - _a.y) * (_c.x - _a.x);
        }

        static bool containsAny(Vector3[] _points, List<int> _indices, int _a, int _b, int _c)
        {
            foreach (int k in _indices)
            {
                if (k == _a || k == _b || k == _c)
                    continue;
                var p = _points[k];
                float d0 = cross(_points[_a], _points[_b], p), d1 = cross(_points[_b], _points[_c], p), d2 = cross(_points[_c], _points[_a], p);
                // All three crosses share a sign for either winding, so points on an edge also
                // count as inside.
                if ((d0 >= 0f && d1 >= 0f && d2 >= 0f) || (d0 <= 0f && d1 <= 0f && d2 <= 0f))
                    return true;
            }
            return false;
        }
    }
}
