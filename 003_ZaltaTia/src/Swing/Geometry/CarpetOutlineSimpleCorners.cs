/*
 * Builds the outline strip of a carpet mesh from its edge chain, one segment per edge from _min to
 * _max. Each segment writes six vertices: a v = 0 and v = 1 point at the edge start, two corner
 * points, and the pair at the next edge. That last pair is rewritten with the same values as the
 * next segment's first pair. Whether each corner is outside decides the row a corner point sits
 * on, and with it the triangle fan, its UV and whether emboss, fade and weight apply.
 */
using UnityEngine;
namespace Swing.Geometry {
	public abstract class CarpetOutlineSimpleCorners : CarpetOutline {
		public bool limitCornerExtrusion = true;
		#region implemented abstract members of CarpetOutline
		protected override void buildOutline(int _min, int _max, Mesh _mesh)
		{
			var quadCount	= _max - _min;
			// Adjacent segments share a vertex pair, so n segments need 4n + 2 vertices; each
			// segment has four triangles, which is 12 indices.
			var vertexCount	= quadCount * 4 + 2;
			var triCount	= quadCount * 4 * 3;

			initMesh(vertexCount, triCount);

			var verts		= mesh.vertices;
			var tris		= mesh.triangles;
			var uvs			= mesh.uvs;
			var colors		= mesh.colors;
			var normals		= mesh.normals;
			var uv2s		= mesh.uv2s;

			var t0			= 0f;
			var orthUV		= oneOverTileLength;
		
			for (var i = _min; i < _max; i++) {			
				var e0		= edges[i];
				var e1		= edges[i + 1];

				// verts
				var vi		= i * 4;
				var ti		= i * 12;

				verts[vi]		= (Vector2)getVertex0(e0);
				verts[vi + 1]	= (Vector2)getVertex1(e0);
				verts[vi + 2]	= (Vector2)(e0.cornerIsOutside ? e0.cornerA1 : e0.cornerA0);
				verts[vi + 3]	= (Vector2)(e1.cornerIsOutside ? e0.cornerB1 : e0.cornerB0);
				verts[vi + 4]	= (Vector2)getVertex0(e1);
				verts[vi + 5]	= (Vector2)getVertex1(e1);

				// tris
				tris[ti]		= vi;
				tris[ti + 1]	= vi + 1;
				tris[ti + 2]	= vi + 2;
				// Triangle 0-1-2 is always emitted, and 5-4-3 always closes the segment. The two
				// middle triangles depend on whether corners 2 and 3 lie on the v = 1 row.
				if (e0.cornerIsOutside) {
					tris[ti + 3]	= vi;
					tris[ti + 4]	= vi + 2;
					tris[ti + 5]	= vi + 3;
					if (e1.cornerIsOutside) {
						tris[ti + 6]	= vi;
						tris[ti + 7]	= vi + 3;
						tris[ti + 8]	= vi + 4;
					} else {
						tris[ti + 6]	= vi + 2;
						tris[ti + 7]	= vi + 5;
						tris[ti + 8]	= vi + 3;
					}
				} else {
					tris[ti + 3]	= vi + 2;
					tris[ti + 4]	= vi + 1;
					tris[ti + 5]	= vi + 3;
					if (e1.cornerIsOutside) {
						tris[ti + 6]	= vi + 2;
						tris[ti + 7]	= vi + 3;
						tris[ti + 8]	= vi + 4;
					} else {
						tris[ti + 6]	= vi + 1;
						tris[ti + 7]	= vi + 5;
						tris[ti + 8]	= vi + 3;
					}
				}
				tris[ti + 9]	= vi + 5;
				tris[ti + 10]	= vi + 4;
				tris[ti + 11]	= vi + 3;

				// uvs
				var l01 = (verts[vi + 4] - verts[vi]).magnitude;
				var l45 = (verts[vi + 5] - verts[vi + 1]).magnitude;
				// U advances by the mean of both side lengths times oneOverTileLength; e.g. sides
				// 2 and 4 with a factor of 0.5 give a step of 1.5.
				var l05 = (l01 + l45) * 0.5f;
				var l23 = l05 * orthUV;

				var t1 = t0;
				var t2 = t0 + l23;

				t0 += l23;

				uvs[vi]		= new Vector2(t1, 0);
				uvs[vi + 1] = new Vector2(t1, 1);
				if (e0.cornerIsOutside) {
					// A corner point gets U in proportion to its distance along the side it lies
					// on; a corner 1 unit along a side of length 4 gets t1 + l23 * 0.25.
					var l45to2Ratio = (verts[vi + 2] - verts[vi + 1]).magnitude / l45;
					uvs[vi + 2] = new Vector2(t1 + l23 * l45to2Ratio, 1);
				} else {
					var l01to2Ratio = ((Vector2)(verts[vi + 2] - verts[vi])).magnitude / l01;
					uvs[vi + 2] = new Vector2(t1 + l23 * l01to2Ratio, 0);
				}

				if (e1.cornerIsOutside) {
					var l45to3Ratio = ((Vector2)(verts[vi + 5] - verts[vi + 3])).magnitude / l45;
					uvs[vi + 3] = new Vector2(t2 - l23 * l45to3Ratio, 1);
				} else {
					var l01to3Ratio = ((Vector2)(verts[vi + 4] - verts[vi + 3])).magnitude / l01;
					uvs[vi + 3] = new Vector2(t2 - l23 * l01to3Ratio, 0);
				}


				uvs[vi + 4] = new Vector2(t2, 0);
				uvs[vi + 5] = new Vector2(t2, 1);

                // normals
                if (generateNormals)
                {
	                normals[vi] = (Vector2)e0.cornerNormal;
					normals[vi + 1] = (Vector2)e0.cornerNormal;
					normals[vi + 2] = (Vector2)e0.normal;
					normals[vi + 3] = (Vector2)e0.normal;
					normals[vi + 4] = (Vector2)e1.cornerNormal;
	                normals[vi + 5] = (Vector2)e1.cornerNormal;
                }

				// emboss
				verts[vi + 1].z = emboss;
				// Emboss is applied after the UV lengths are measured, while every z is still 0,
				// so the UVs use planar lengths. Only v = 1 row vertices are raised.
				if (e0.cornerIsOutside) {
					verts[vi + 2].z = emboss;
				}
				if (e1.cornerIsOutside) {
					verts[vi + 3].z = emboss;
				}
				verts[vi + 5].z = emboss;

				// fade
				if (fadeOutColor) {
					colors[vi + 1].a = 0;
					if (e0.cornerIsOutside) {
						colors[vi + 2].a = 0;
					}
					if (e1.cornerIsOutside) {
						colors[vi + 3].a = 0;
					}
					colors[vi + 5].a = 0;
				}

				// weights
				if (generateWeights)
				{
					uv2s[vi + 1].x = 1;
					if (e0.cornerIsOutside) {
						uv2s[vi + 2].x = 1;
					}
					if (e1.cornerIsOutside) {
						uv2s[vi + 3].x = 1;
					}
					uv2s[vi + 5].x = 1;
				}
			}
		}

		/// <summary>
		/// Only with limitCornerExtrusion on and an inside corner is the v = 0 point replaced by p1
		/// minus the corner vector clamped to extrusionLength.
		/// </summary>
		Vector2 getVertex0(Edge e0) {
			if (!limitCornerExtrusion || e0.cornerIsOutside) {
				return e0.p0;
			}
			return e0.p1 - e0.getCornerVectorClamped(extrusionLength);
		}
		/// <summary>
		/// Mirror of getVertex0: only an outside corner under the limit moves the v = 1 point to p0
		/// plus the clamped corner vector.
		/// </summary>
		Vector2 getVertex1(Edge e0) {
			if (!limitCornerExtrusion || !e0.cornerIsOutside) {
				return e0.p1;
			}
			return e0.p0 + e0.getCornerVectorClamped(extrusionLength);
		}
		#endregion
	}
}
