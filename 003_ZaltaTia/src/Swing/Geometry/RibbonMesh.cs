/*
 * Collects segments for one Ribbon and builds them into a Unity Mesh. init resets the counts. add
 * pre-builds each segment, keeps only those with vertices and sums vertex and triangle totals.
 * build sizes the shared MeshData once, lets each segment write its block at running offsets, then
 * applies the result. Call init first, then add for each segment, then build.
 */
using UnityEngine;
using ZaltaTia;

namespace Swing.Geometry
{
    public class RibbonMesh
    {
        /// <summary>
        /// Starts with room for three segments and doubles when full; the array is never shrunk, so
        /// init only resets segmentCount.
        /// </summary>
        RibbonMeshSegment[] segments = new RibbonMeshSegment[3];
        int segmentCount = 0;
        readonly MeshData mesh = new MeshData();
        Ribbon ribbon;

        int vertexCount;
        int triangleCount;

        public void init(Ribbon _ribbon) {
            this.ribbon = _ribbon;
            this.vertexCount = 0;
            this.triangleCount = 0;
            this.segmentCount = 0;
        }

        public void add(ref RibbonMeshSegment _segment) {

            _segment.preBuild();

            if (_segment.vertexCount == 0)
                return;

            this.vertexCount += _segment.vertexCount;
            this.triangleCount += _segment.triangleCount;

            if (this.segments.Length == this.segmentCount) {
                System.Array.Resize(ref this.segments, this.segmentCount * 2);
            }
            this.segments[this.segmentCount++] = _segment;
        }

        public void build(Mesh _targetMesh, bool _needsColors, bool _needsNormals, bool _needsTangents, bool _needsUV2s) {

            if (this.vertexCount == 0) {
                this.clear(_targetMesh);
                return;
            }

            this.mesh.resizeVertices(this.vertexCount);
            this.mesh.resizeTriangles(this.triangleCount);
            this.mesh.resizeUVs(this.vertexCount);
            // Optional channels are sized only when requested and set to null otherwise.
            this.mesh.colors = _needsColors ? this.mesh.resizeColors(this.vertexCount) : null;
            this.mesh.normals = _needsNormals ? this.mesh.resizeNormals(this.vertexCount) : null;
            this.mesh.tangents = _needsTangents ? this.mesh.resizeTangents(this.vertexCount) : null;
            this.mesh.uv2s = _needsUV2s ? this.mesh.resizeUV2s(this.vertexCount) : null;

            int vertexIndex = 0;
            int triangleIndex = 0;

            for (int iSeg = 0; iSeg < this.segmentCount; iSeg++) {

                // Offsets accumulate: segments with 10 and 6 vertices write at vertex 0 and then
                // at vertex 10, and triangles work the same way.
                this.segments[iSeg].buildMesh(this.ribbon, this.mesh, vertexIndex, triangleIndex);
                vertexIndex += this.segments[iSeg].vertexCount;
                triangleIndex += this.segments[iSeg].triangleCount;

            }

            this.mesh.apply(_targetMesh, true);
        }

        public void clear(Mesh _targetMesh) {
            this.mesh.clear();
            this.mesh.apply(_targetMesh, true);
        }

    }
}
