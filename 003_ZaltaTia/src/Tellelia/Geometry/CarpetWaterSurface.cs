/*
 * Builds a water mesh by extruding a carpet's edge outline sideways and splitting its height into
 * bands, then renders each band as its own depth-sorted slice while publishing reflection and
 * soft-surface values as global shader parameters. buildMesh hands off to buildOutline, which
 * groups runs of closed edges into strips, writes vertex columns band by band and turns each band
 * into one submesh wrapped by a MeshSlice. The component is itself the water render element: its
 * culling pass stores worldBounds and isVisible, and the slices read both instead of culling
 * alone. Render registration does nothing until the first build has created meshSlices.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZaltaTia;
using ZaltaTia.Seasons;
using Swing;
using Swing.Geometry;

namespace Tellelia.Geometry
{
	public abstract class CarpetWaterSurface : CarpetMeshComponent, IRenderer, IRenderWater, IRenderElement, IUpdatable
	{
		/// <summary>
		/// Extrusion offsets along the tilted direction, as a range: fraction 0 of the height sits
		/// at min and 1 at max.
		/// </summary>
		public FloatRange extrusion = new FloatRange(-1f, 1f);
		/// <summary>
		/// Tilt of the extrusion direction in degrees, applied around the axis perpendicular to
		/// each edge's extrusion vector (see getPos).
		/// </summary>
		public Angle extrusionAngle = Angle.piBy2;
		[Tooltip("Tile length / width")]
		public Vector2 tiling = new Vector2(1f, 1f);
		[Tooltip("if set to true, will not try to compensate the reflection equations by taking the extrusionAngle into consideration")]
		public bool ignoreAngleInReflectionEquation = false;

		/// <summary>
		/// Target length of one quad along an edge; each edge gets ceil(length /
		/// tessellationLength) quads, so 2.5 with 1 gives 3.
		/// </summary>
		[ValidatorRange(0.1f, float.PositiveInfinity)]
		public float tessellationLength = 1f;
		/// <summary>
		/// Number of height bands; each becomes its own submesh and slice with its own vertices.
		/// </summary>
		[ValidatorRange(1, 256)]
		public int tessellationY = 2;
		/// <summary>
		/// Distances over which alpha ramps up at the start (min) and down at the end (max) of each
		/// edge; 0 on either side means no ramp there.
		/// </summary>
		[ValidatorRange(0f, float.PositiveInfinity)]
		public FloatRange fadeLength;
		/// <summary>
		/// Same ramp as fadeLength, applied across the extrusion height.
		/// </summary>
		[ValidatorRange(0f, float.PositiveInfinity)]
		public FloatRange fadeWidth;

		[Tooltip("can offset the sorting offset of all slices (used for water puddle)")]
		public float sliceSortingOffset = 0f;
		[Tooltip("can scale the z of all slices (used for water puddle)")]
		public float sliceSortingScaleFactor = 1f;

		/// <summary>
		/// Mirror uses widthLeft on both sides with the sign flipped on the right, and LeftAndRight
		/// uses widthRight for the right side.
		/// </summary>
		public enum WidthCurveMode
		{
			Off,
			Mirror,
			LeftAndRight,
		}
		public WidthCurveMode widthCurveMode;
		private bool useWidthCurve
		{
			get
			{
				return widthCurveMode != WidthCurveMode.Off;
			}
		}
		private bool useWidthCurveRight
		{
			get
			{
				return widthCurveMode == WidthCurveMode.LeftAndRight;
			}
		}
		private bool mirrorWidthCurveLeft
		{
			get
			{
				return widthCurveMode == WidthCurveMode.Mirror;
			}
		}
		[System.Serializable]
		public class WidthCurve
		{
			[CurveRange(0f, -1f, 1f, 1f)]
			public AnimationCurve curve;
			/// <summary>
			/// Curve value at _t scaled by the multiplier range interpolated at the same _t.
			/// </summary>
			public float evaluate(float _t)
			{
				return curve.Evaluate(_t) * multiplier.lerp(_t);
			}
			public FloatRange multiplier = new FloatRange(1f, 1f);
		}
		[DependsOn("useWidthCurve")]
		public WidthCurve widthLeft = new WidthCurve()
		{
			curve = AnimationCurve.EaseInOut(0f, -1f, 1f, 1f),
		};
		[DependsOn("useWidthCurveRight")]
		public WidthCurve widthRight = new WidthCurve()
		{
			curve = AnimationCurve.EaseInOut(0f, 1f, 1f, -1f),
		};

		public Material material;

		/// <summary>
		/// Reusable CPU-side buffers; indices are split into submeshes by hand after the vertices
		/// are applied.
		/// </summary>
		protected readonly MeshData mesh = new MeshData();
		/// <summary>
		/// Runs of consecutive closed edges found during the last build.
		/// </summary>
		private readonly List<EdgeStrip> strips = new List<EdgeStrip>();

		/// <summary>
		/// Local bounds from the last build; update and preCull turn them into worldBounds.
		/// </summary>
		private Bounds meshBounds;
		private Bounds worldBounds;

		protected override string newMeshName
		{
			get
			{
				return "water";
			}
		}

		/// <summary>
		/// A carpet with fewer than two nodes has no edge to extrude, so the mesh is cleared
		/// instead.
		/// </summary>
		protected override void buildMesh(Mesh _mesh)
		{
			if (carpet.nodeCount < 2)
			{
				mesh.clear();
				mesh.apply(_mesh, true);
				return;
			}

			buildOutline(0, carpet.edgeCount, _mesh);
		}

		/// <summary>
		/// Vertices are laid out per band, then per strip, as columns of two (bottom then top of
		/// the band), so a strip with N quads takes N+1 columns.
		/// </summary>
		private void buildOutline(int _min, int _max, Mesh _mesh)
		{
			float invTess = 1f / tessellationLength;
			float invTiling = 1f / tiling.x;
			// V runs from 0 to the extrusion height divided by tiling.y, so textures repeat every
			// tiling.y units up the height.
			FloatRange tileY = new FloatRange(0f, (extrusion.max - extrusion.min) / tiling.y);

			Carpet.Edge[] edges = carpet.edges;
			strips.Clear();

			// identify strips and allocate

			int quads = 0;

			EdgeStrip s = default(EdgeStrip);
			s.min = _min;
			s.length = 0f;
			s.quadCount = 0;

			// An open edge ends the current strip and is never meshed; the next strip begins after
			// it. Lengths 2.5 and 1 then an open edge, with tessellationLength 1, give one strip
			// of 4 quads.
			for (int i = _min; i < _max; ++i)
			{
				Carpet.Edge e = edges[i];

				if (!e.open)
				{
					s.length += e.length;
					int q = Mathf.CeilToInt(e.length * invTess);
					s.quadCount += q;
					quads += q;
				}
				else
				{
					if (s.length > 0)
					{
						s.max = i;
						strips.Add(s);
					}

					s.length = 0f;
					s.quadCount = 0;
					s.min = i + 1;
				}
			}

			// Closes the last strip when the range ends on a closed edge.
			if (s.length > 0f)
			{
				s.max = _max;
				strips.Add(s);
			}

			// Each strip needs one extra column, so each band has (quads + strips) columns of two
			// vertices.
			int verts = quads * 2 + strips.Count * 2;
			int indices = quads * 6;

			// tesselate Y for fine curvature (cannot do on normal pass due to the non-planarity, shouldn't cost much)
			verts *= tessellationY;
			indices *= tessellationY;

			// allocate mesh data

			mesh.resizeVertices(verts);
			mesh.resizeTriangles(indices);
			mesh.resizeUVs(verts);
			mesh.colors = mesh.resizeAndClearColors(verts, Color.white);

			// build triangles

			Vector3[] vert = mesh.vertices;
			int[] tri = mesh.triangles;
			Vector2[] uv = mesh.uvs;
			Color32[] col = mesh.colors;

			int vi = 0;
			int ti = 0;

			Color32 white = Color.white;

			float invTessY = 1f / tessellationY;

			// Bands share no vertices, so each band's index block can later be copied out as its
			// own submesh.
			for (int y = 0; y < tessellationY; ++y)
			{
				float v0 = y * invTessY;
				float v1 = (y + 1) * invTessY;

				float tt0 = tileY.lerp(v0);
				float tt1 = tileY.lerp(v1);

				float sec = extrusion.max - extrusion.min;

				// Fade across the height is based on the band's bottom and top heights within the
				// full extrusion.
				float fadeV0 = getFade(fadeWidth, sec, sec * v0);
				float fadeV1 = getFade(fadeWidth, sec, sec * v1);

				for (int si = 0; si < strips.Count; ++si)
				{
					EdgeStrip str = strips[si];
					float deg = 0f;

					// Column counter for this strip; vi stays at the strip's first column for the
					// triangle pass below.
					int viWrite = vi;

					for (int e0i = str.min; e0i < str.max; ++e0i)
					{
						Carpet.Edge e0 = edges[e0i];
						Carpet.Edge e1 = edges[e0i + 1];

						// The left width offset is taken at e0's start and the right offset at e1,
						// which starts where e0 ends, so the width moves from the left curve to
						// the right curve along each edge.
						Vector3 p0l = getPos(e0, v0, true);
						Vector3 p1l = getPos(e0, v1, true);
						Vector3 p0r = getPos(e1, v0, false);
						Vector3 p1r = getPos(e1, v1, false);

						int count = Mathf.CeilToInt(e0.length * invTess);
						float lstep = 1f / count;

						// Only the strip's last edge writes its t = 1 column; for the others that
						// column is the next edge's t = 0 column.
						int end = e0i == str.max - 1 ? count + 1 : count;

						for (int i = 0; i < end; ++i)
						{
							int vi0 = viWrite++ * 2;
							float t = i * lstep;

							vert[vi0 + 0] = Vector3.Lerp(p0l, p0r, t);
							vert[vi0 + 1] = Vector3.Lerp(p1l, p1r, t);
							
							// U accumulates along the whole strip, so the texture stays continuous
							// across edge joints.
							float tt = deg + e0.length * invTiling * t;
							uv[vi0 + 0] = new Vector2(tt, tt0);
							uv[vi0 + 1] = new Vector2(tt, tt1);

							float fadeLengthFwd = getFade(fadeLength, e0.length, e0.length * t);

							// Alpha is the product of the fade along the edge and the fade across
							// the height.
							col[vi0 + 0] = white.a(fadeLengthFwd * fadeV0);
							col[vi0 + 1] = white.a(fadeLengthFwd * fadeV1);
						}

						deg += e0.length * invTiling;
					}

					// Quad qi joins columns qi and qi+1: vertices vi0/vi0+1 are the bottom/top of
					// the first column and vi0+2/vi0+3 those of the next.
					for (int qi = 0; qi < str.quadCount; ++qi)
					{
						int vi0 = (vi + qi) * 2;
						int ti0 = (ti + qi) * 6;

						tri[ti0 + 0] = vi0;
						tri[ti0 + 1] = vi0 + 1;
						tri[ti0 + 2] = vi0 + 3;

						tri[ti0 + 3] = vi0 + 3;
						tri[ti0 + 4] = vi0 + 2;
						tri[ti0 + 5] = vi0;
					}

					// vi counts columns, hence quadCount + 1; ti counts quads.
					vi += str.quadCount + 1;
					ti += str.quadCount;
				}
			}

			// Triangles are left out of apply because they are set per submesh below.
			mesh.triangles = null;
			mesh.apply(_mesh, false);

			// copy triangles per subMesh

			int subIndices = quads * 6;
			int[] subTri = new int[subIndices];

			// Band si owns the index block starting at si * quads * 6.
			_mesh.subMeshCount = tessellationY;

			for (int si = 0; si < tessellationY; ++si)
			{
				System.Array.Copy(tri, si * subIndices, subTri, 0, subIndices);
				_mesh.SetTriangles(subTri, si);
			}

			mesh.recalculate(_mesh);
			this.meshBounds = _mesh.bounds;

			// build slice meshes for rendering (batching, Y sorting)

			bool rebuild = !MeshManager.isBakingMeshes;

			// Render elements are disabled before meshSlices is resized and enabled again after,
			// so nothing stays registered under a stale slice; this is skipped while MeshManager
			// is baking meshes.
			if (rebuild)
				render_onDisable();

			ArrayExtensions.resizeNew(ref meshSlices, tessellationY);

			for (int i = 0; i < tessellationY; ++i)
			{
				MeshSlice m = meshSlices[i];
				m.owner = this;
				m.mesh = _mesh;
				m.subMeshIndex = i;
				m.material = material;
				m.transform = transform;
				// Sorting offset is the depth of the band's lower line at the first edge, scaled
				// and offset by the slice settings.
				m.zOffset = getPos(edges[0], i * invTessY).z * sliceSortingScaleFactor + sliceSortingOffset;
			}

			if (rebuild)
				render_onEnable();
		}

		/// <summary>
		/// A null _isLeft leaves out the width offset, giving the point on the extrusion center
		/// line.
		/// </summary>
		private Vector3 getPos(Carpet.Edge e0, float ty, bool? _isLeft = null)
		{
			Quaternion rot = Quaternion.AngleAxis(extrusionAngle.deg, e0.extrusionVector.perpendicular());
			Vector3 extrusionDir = rot * Vector3.forward;

			Vector3 p0 = (Vector3)e0.pos + extrusionDir * extrusion.lerp(ty);

			if (_isLeft.HasValue && useWidthCurve)
			{
				// In Mirror mode the right side is the negated left curve, so a left value of -1
				// becomes +1.
				float w = _isLeft.Value ? widthLeft.evaluate(ty) : mirrorWidthCurveLeft ? -widthLeft.evaluate(ty) : widthRight.evaluate(ty);
				Vector3 widthDir = rot * Vector3.right;
				p0 += widthDir * w;
			}

			return p0;
		}

		/// <summary>
		/// Linear ramp in from 0 and out to 0. With fade (0.5, 1) over 4 units, dist 0.25 gives
		/// 0.5, dist 3.5 gives (4 - 3.5) / 1 = 0.5, and dist 2 gives 1.
		/// </summary>
		private static float getFade(FloatRange _fade, float _totalDist, float _dist)
		{
			if (_dist < _fade.min)
			{
				return _dist / _fade.min;
			}
			else if (_dist > _totalDist - _fade.max)
			{
				return (_totalDist - _dist) / _fade.max;
			}
			else
			{
				return 1f;
			}
		}

		#region RENDERING

		public MaterialPropertyBlock propertyBlock { get; set; }
		/// <summary>
		/// Set by this component's cullAndSort and read by every slice.
		/// </summary>
		bool isVisible;

		/// <summary>
		/// One render element per band submesh, so bands can be sorted against other objects at
		/// their own depth.
		/// </summary>
		private class MeshSlice : IRenderObject, IRenderElement
		{
			public CarpetWaterSurface owner;
			public Mesh mesh;
			public int subMeshIndex;
			public Material material;
			public Transform transform;
			public float zOffset;
			public RenderElementData<IRenderObject> renderElement;
			Transform IRenderElement.sortingTransform { get { return transform; } set { } }
			/// <summary>
			/// Uses the bounds from the owner's latest preCull, not per-band bounds.
			/// </summary>
			void IRenderElement.preCull(out Bounds _bounds, out RenderFlags _flags)
			{
				_bounds = owner.worldBounds; // NOTE: we use the parent's bounds
				_flags = RenderFlags.Diffuse;
			}
			/// <summary>
			/// Slices are skipped when the owner was last found not visible; otherwise they sort at
			/// the transform depth plus the band offset.
			/// </summary>
			bool IRenderElement.cullAndSort(out long _sortingWeight)
			{
				if (!owner.isVisible)
				{
					_sortingWeight = 0L;
					return false;
				}

				_sortingWeight = RenderManager.computeSortingWeight(transform.position.z + zOffset, 0);
				return true;
			}
			void IRenderElement.render(RenderContext _context)
			{
				_context.render(mesh, transform, material, owner.propertyBlock, subMeshIndex);
			}
			GameObject IRenderElement.gameObject { get { return transform.gameObject; } }
		}
		private MeshSlice[] meshSlices;
		private RenderElementData<IRenderWater> renderElement;

		#region REGISTER

		/// <summary>
		/// Registers for transform-change updates only when an update manager exists.
		/// </summary>
		private void registerUpdate()
		{
			if (!Manager.update)
				return;

			Manager.update.register(this, UpdateMode.OnTransformChange);
		}
		private void unregisterUpdate()
		{
			if (!Manager.update)
				return;

			Manager.update.unregister(this, UpdateMode.OnTransformChange);
		}

		#endregion
		#region MESSAGES

		protected override void OnEnable()
		{
			base.OnEnable();

			render_onEnable();
			registerUpdate();
		}
		protected override void OnDisable()
		{
			base.OnDisable();

			render_onDisable();
			unregisterUpdate();
		}
		protected override void OnDestroy()
		{
			base.dummy_OnDestroy();

			unregisterUpdate();
		}
		/// <summary>
		/// Rechecks registration of the component and all slices after reparenting.
		/// </summary>
		protected override void OnTransformParentChanged()
		{
			base.dummy_OnTransformParentChanged();

			render_checkRegister(false);
		}

		#endregion
		#region ELEMENT

		/// <summary>
		/// Does nothing until the first build has created meshSlices.
		/// </summary>
		private void render_onEnable()
		{
			if (meshSlices == null)
				return;

			renderElement.onEnable(this);

			for (int i = 0, c = meshSlices.Length; i < c; ++i)
			{
				MeshSlice m = meshSlices[i];
				m.renderElement.onEnable(m);
			}
		}
		private void render_onDisable()
		{
			if (meshSlices == null)
				return;

			renderElement.onDisable(this);

			for (int i = 0, c = meshSlices.Length; i < c; ++i)
			{
				MeshSlice m = meshSlices[i];
				m.renderElement.onDisable(m);
			}
		}
		private void render_checkRegister(bool _force)
		{
			if (meshSlices == null)
				return;

			renderElement.checkRegister(this, _force);

			for (int i = 0, c = meshSlices.Length; i < c; ++i)
			{
				MeshSlice m = meshSlices[i];
				m.renderElement.checkRegister(m, _force);
			}
		}

		#endregion
		#region SURFACE PARAMETERS

		[ValidatorRange(0.01f, float.PositiveInfinity)]
		public FloatRange reflectionMaxDisplayDist = new FloatRange(6f, 8f);
		[Range(-1f, 1f)]
		public float reflectionSurfaceClampOffset = 0.08f;
		[Range(-1f, 1f)]
		public float softSurfaceClampOffset = 0.08f;
		[Range(0f, 2f)]
		public float softSurfaceDistTop = 0.1f;
		[Range(0f, 2f)]
		public float softSurfaceDistBot = 0.19f;
		[Range(0f, 2f)]
		public float softSurfaceDistBotIce = 0.03f;
		[Range(-1f, 1f)]
		public float softSurfaceVerticalOffset = 0f;

		public float CS_forceWaterCursor { get; set; }

		[Range(0f, 1f)]
		public float waterToIceCursor = 0f;
		/// <summary>
		/// Skips when already at the target; otherwise interpolates over _duration, one step per
		/// frame.
		/// </summary>
		public void changeWaterToIceCursor(float _cursor, float _duration)
		{
			if (waterToIceCursor.approx(_cursor))
				return;

			StartCoroutine(changeWaterToIceCursorCoroutine(waterToIceCursor, _cursor, _duration));
		}
		private IEnumerator changeWaterToIceCursorCoroutine(float _from, float _to, float _duration)
		{
			float time = 0f;

			while (time <= _duration)
			{
				// A duration of zero or less jumps straight to the target on the first frame, and
				// the loop then ends.
				float t = _duration > 0f ? Mathf.Clamp01(time / _duration) : 1f;

				waterToIceCursor = Mathf.Lerp(_from, _to, t);

				time += Time.deltaTime;
				yield return Wait.forNextFrame;
			}
		}

		[Range(0f, 1f)]
		public float softPower = 1;

		public bool useSoftSurfaceSeparatePass = true;

		public bool useReflectionOffset;
		[DependsOn("useReflectionOffset")]
		public float reflectionOffsetBase;
		[DependsOn("useReflectionOffset")]
		public float reflectionOffset;

		#endregion
		#region IRENDERER

		Transform IRenderElement.sortingTransform
		{
			get { return transform; }
			set { }
		}
		void IRenderElement.preCull(out Bounds _bounds, out RenderFlags _flags)
		{
			// Refreshes worldBounds each cull pass, and the slices reuse them.
			_bounds = worldBounds = transform.transformBounds(meshBounds);
			_flags = RenderFlags.None; // forward only
		}
		bool IRenderElement.cullAndSort(out long _sortingWeight)
		{
			isVisible = FrustumCulling.isVisible(worldBounds);

			if (!isVisible)
			{
				_sortingWeight = 0L;
				return false;
			}

			_sortingWeight = RenderManager.computeSortingWeight(transform.position.z, 0);
			return true;
		}
		/// <summary>
		/// Draws nothing itself, since the slices draw the geometry.
		/// </summary>
		void IRenderElement.render(RenderContext _context) { }
		GameObject IRenderElement.gameObject { get { return gameObject; } }

		/// <summary>
		/// Distance from the render position, in carpet local space, to the nearest point on the
		/// carpet; an invalid carpet gives float.MaxValue.
		/// </summary>
		float IRenderWater.evaluateRenderPriority(Camera _camera, Vector3 _renderPos)
		{
			if (!carpet.isValid)
				return float.MaxValue;

			return carpet.getClosestPoint(carpet.transform.InverseTransformPoint(_renderPos)).distance;
		}

		void IRenderWater.bindSurfaceParameters()
		{
			if (!carpet.isValid)
				return;

			Carpet.Edge e0 = carpet.edges[0];

			Vector3 ymin = transform.TransformPoint(getPos(e0, 0f));
			Vector3 ymax = transform.TransformPoint(getPos(e0, 1f));

			// Profile line y = a*z + b through the world bottom and top of the extrusion at the
			// first edge; bottom (y 0, z 0) and top (y 1, z 2) give a 0.5, b 0.
			float a = ignoreAngleInReflectionEquation ? 0f : (ymax.y - ymin.y) / (ymax.z - ymin.z);
			float b = ymin.y - a * ymin.z;

			Vector4 equation = new Vector4(a, b, 0, 0);

			// world-space reflection plane computation

			Vector3 normal = ignoreAngleInReflectionEquation ? Vector3.up : transform.TransformDirection(e0.dir.perpendicular());
			Vector3 point = transform.TransformPoint(e0.pos);

			Plane plane = new Plane(normal, point);

			// set global parameters
			Shader.SetGlobalVector(ShaderID._ReflectionPlane, new Vector4(plane.normal.x, plane.normal.y, plane.normal.z, plane.distance));
			Shader.SetGlobalVector(ShaderID._ReflectionPlaneProfileLineEquation, equation);
			// CS_forceWaterCursor 1 pushes the sent cursor to 0; 0 sends waterToIceCursor
			// unchanged.
			Shader.SetGlobalFloat(ShaderID._WaterToIceCursor, Mathf.Lerp(waterToIceCursor, 0f, CS_forceWaterCursor));
			Shader.SetGlobalVector(ShaderID._ReflectionClampOffset, new Vector4(reflectionSurfaceClampOffset, softSurfaceClampOffset, softSurfaceVerticalOffset, softPower));


			// Bottom soft distance moves from the water value to the ice value as the cursor goes
			// from 0 to 1.
			float softSurfaceDistBotFromWaterCursor = Mathf.Lerp(softSurfaceDistBot, softSurfaceDistBotIce, waterToIceCursor);
			Shader.SetGlobalVector(ShaderID._ReflectionMaxDisplayDist, new Vector4(reflectionMaxDisplayDist.min, reflectionMaxDisplayDist.max, softSurfaceDistTop, softSurfaceDistBotFromWaterCursor));

			// Written on every bind, even when useReflectionOffset is off, but sent only when it
			// is on.
			reflectionOffset = transform.positionY() - reflectionOffsetBase;
			Shader.SetGlobalVector(ShaderID._ReflectionOffset, useReflectionOffset ? new Vector4(0f, reflectionOffset, 0f, 0f) : Vector4.zero);
		}

		bool IRenderWater.useSoftPass { get { return useSoftSurfaceSeparatePass; } }

		#endregion

		#endregion

		/// <summary>
		/// Runs on transform changes so bounds follow the moved object between builds.
		/// </summary>
		void IUpdatable.update()
		{
			// if object has moved, recompute world bounds
			worldBounds = transform.transformBounds(meshBounds);
		}

		/// <summary>
		/// Edge index range [min, max) of closed edges, with their total length and quad count.
		/// </summary>
		private struct EdgeStrip
		{
			public int min, max;
			public float length;
			public int quadCount;
		}
	}
}
