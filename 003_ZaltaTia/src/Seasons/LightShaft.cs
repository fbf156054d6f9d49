/*
 * Builds a flat procedural mesh of ring sectors, one per configured shaft, each cut into quads
 * about tileAngle wide. buildMesh makes two passes over shafts. The first works out each shaft's
 * quad count, caches it in Shaft.tessellation and sums the total to size MeshData. The second
 * writes four vertices and four UVs per quad into consecutive slots.
 */
using UnityEngine;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
    public abstract class LightShaft : ProceduralMeshComponent
    {
        [System.Serializable]
        public class Shaft
        {
            public Angle min;
            public Angle max;
            public float minRadius = 0.5f;
            public float maxRadius = 2f;
            internal int tessellation;
        }

        public Shaft[] shafts;
        public Angle tileAngle = Angle.fromDegrees(5);
        public float tileLength = 1;
        protected override void buildMesh(UnityEngine.Mesh _mesh)
        {
            int vertexCount = 0;
            for (int i = 0; i < shafts.Length; i++)
            {
                Shaft s = shafts[i];
                // Example: a 30 degree span with the default 5 degree tileAngle gives 6 quads. A
                // zero span gives 0, and that shaft adds nothing to the mesh.
                s.tessellation = Mathf.CeilToInt(Angle.getShortestDelta(s.min, s.max).rad / tileAngle.rad);
                vertexCount += s.tessellation;
            }
            MeshData m = new MeshData();
            m.init(vertexCount, true);
            float divLength = 1f / tileLength;
            int iv = 0;
            for (int i = 0; i < shafts.Length; i++)
            {
                Shaft s = shafts[i];
                int tessellation = s.tessellation;
                // U runs along the radius in tile units, so radii 0.5 to 2 with tileLength 1 give
                // 1.5 texture repeats. V goes from 0 to 1 across each angular step.
                float uWidth = (s.maxRadius - s.minRadius) * divLength;
                for (int t = 0; t < tessellation; t++)
                {
                    Angle angle0 = Angle.lerp(s.min, s.max, (float)t / tessellation);
                    Angle angle1 = Angle.lerp(s.min, s.max, (float)(t + 1) / tessellation);
                    Vector2 n0 = angle0.toDirection();
                    Vector2 n1 = angle1.toDirection();
                    Vector2 pos00 = n0 * s.minRadius;
                    Vector2 pos01 = n0 * s.maxRadius;
                    Vector2 pos10 = n1 * s.minRadius;
                    Vector2 pos11 = n1 * s.maxRadius;

                    // Corners go inner-start, inner-end, outer-end, outer-start, and the UVs below
                    // follow the same order.
                    int ivb = iv * 4;
                    m.vertices[ivb] = pos00;
                    m.vertices[ivb + 1] = pos10;
                    m.vertices[ivb + 2] = pos11;
                    m.vertices[ivb + 3] = pos01;

                    m.uvs[ivb] = new UnityEngine.Vector2(0, 0);
                    m.uvs[ivb + 1] = new UnityEngine.Vector2(0, 1);
                    m.uvs[ivb + 2] = new UnityEngine.Vector2(uWidth, 1);
                    m.uvs[ivb + 3] = new UnityEngine.Vector2(uWidth, 0);
                    iv++;
                }
            }
            m.apply(_mesh, true);
        }
    }
}
