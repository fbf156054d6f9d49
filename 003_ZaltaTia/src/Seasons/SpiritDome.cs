/*
 * Builds and animates a dome made of two half-sphere meshes, a front one and a back one, whose
 * vertex colors can fade toward the rim. OnEnable rebuilds both meshes through createHalfDome,
 * which writes a pole vertex and rings of vertices, then joins them into triangles. Every Update
 * copies the reveal transform's position into the dome modifier and asks both property providers
 * to rebuild, so the reveal point follows that transform each frame. show and hide only set the
 * visible flag and play an Animator state; show also activates the GameObject first, and hide
 * leaves it active.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class SpiritDome : BaseMonoBehaviour
	{
		[ValidatorRange(0.1f, float.PositiveInfinity)]
		public float radius = 1;
		/// <summary>
		/// Number of quad columns across each half dome. Each ring gets this plus one vertices, so
		/// the last column has its own edge vertex.
		/// </summary>
		public int longitude = 3;
		/// <summary>
		/// Number of rings from the pole down to the equator; the last ring lies on the equator.
		/// </summary>
		public int latitude = 15;

		[HeaderAttribute("internal")]
		public Transform revealTransform;

		public MaterialModifier.MaterialPropertyBlockProvider domePropertyProvider;
		public MaterialModifier.MaterialPropertyBlockProvider domeDistortionPropertyProvider;

		public SpiritDomeModifier domeProperty;

		[DependsOn("useAlphaTransition")]
		[Range(0, 1)]
		public float alphaStart = 1;
		[Range(0, 1)]
		public float alphaEnd = 1;
		public bool useAlphaTransition;
		/// <summary>
		/// Multiplies vertex z after the normals are computed, so the normals stay those of a round
		/// sphere while the shape is squashed or stretched in depth.
		/// </summary>
		public float depthScale = 1;

		public MeshFilter frontMesh;
		public MeshFilter frontDistortionMesh;
		public MeshFilter backMesh;

		public AnimParams animParams;

		protected override void OnEnable()
		{
			base.dummy_OnEnable();
			createDome(false);
		}

		protected override void Update()
		{
			base.dummy_Update();
			updateRevealPosition();
		}

		[Serializable]
		public class AnimParams
		{
			/// <summary>
			/// Hashed once here and passed to Animator.Play by playState.
			/// </summary>
			public static readonly int idleState = Animator.StringToHash("idle");
			public static readonly int showState = Animator.StringToHash("show");
			public static readonly int showInstantState = Animator.StringToHash("show instant");
			public static readonly int hideState = Animator.StringToHash("hide");
			public static readonly int hideInstantState = Animator.StringToHash("hide instant");
			public Animator animator;

			public void playState(int _hash)
			{
				animator.Play(_hash);
			}
		}

		public bool visible { get; private set; }

		public void show(bool _instant = false)
		{
			// Activated before playing so the show animation starts on an active object.
			gameObject.SetActive(true);
			visible = true;
			animParams.playState(_instant ? AnimParams.showInstantState : AnimParams.showState);
		}

		public void hide(bool _instant = false)
		{
			visible = false;
			animParams.playState(_instant ? AnimParams.hideInstantState : AnimParams.hideState);
		}

		private void updateRevealPosition()
		{
			// The position is written before both rebuild requests so that both providers see the
			// new reveal point.
			domeProperty.revealPos = revealTransform.position;
			domePropertyProvider.requestRebuild();
			domeDistortionPropertyProvider.requestRebuild();
		}

		private void createDome(bool _forceCreate = true)
		{
			createHalfDome(true, true);
			createHalfDome(false, true);
		}

		private Color getColor(float _factor)
		{
			// _factor is a ring's latitudeFactor, which is 0 at the pole and 1 at the equator.
			// With the fade on, newAlpha falls linearly from 1 at alphaStart to 0 at alphaEnd. For
			// example, start 0.5, end 1 and factor 0.75 give 1 - 0.25 / 0.5 = 0.5. A range where
			// start >= end turns the fade off.
			if (!useAlphaTransition || _factor < alphaStart || alphaStart >= alphaEnd)
				return Color.white;
			if (_factor >= alphaEnd)
				return Color.white.a(0);
			var newAlpha = 1f - ((_factor - alphaStart) / (alphaEnd - alphaStart));
			if (newAlpha < 0 || newAlpha > 1)
				newAlpha = Mathf.Clamp01(newAlpha);
			return Color.white.a(newAlpha);
		}

		private void createHalfDome(bool _front, bool _forceCreate = true)
		{
			var meshFilter = _front ? frontMesh : backMesh;
			var meshFilter2 = _front ? frontDistortionMesh : null;
			// On the front half this mesh is also shared with the distortion filter, so one
			// rebuild updates both.
			var mesh = meshFilter.sharedMesh;
			if (!_forceCreate && mesh != null)
				return;
			if (mesh == null)
			{
				mesh = new Mesh();
				meshFilter.sharedMesh = mesh;
				if (meshFilter2)
					meshFilter2.sharedMesh = mesh;
			}

			// recreate the mesh from scratch
			mesh.Clear();

			var r = radius;

			var _longitudes = longitude;
			var _latitudes = latitude;

			// allocate enough vertices to define theta/sigma quadrants
			var vertexCount = (_longitudes + 1) * _latitudes + 1;
			var vert = new Vector3[vertexCount];
			var vertColor = new Color[vertexCount];
			var normals = new Vector3[vertexCount];
			var uv = new Vector2[vertexCount];

			// The front half sweeps theta from pi to 2pi, where sin is negative, so its vertices
			// have z <= 0. The back half sweeps 0 to pi and has z >= 0.
			var rotateOffset = _front ? Mathf.PI : 0;

			// create first vertex
			vertColor[0] = getColor(0);
			vert[0] = Vector3.up * r;

			normals[0] = Vector3.up;
			uv[0] = Vector2.zero;

			// create all other vertices, from top to bottom
			for (int curLat = 0; curLat < _latitudes; curLat++)
			{
				float latitudeFactor = 1f * (curLat + 1) / _latitudes;

				// sigma is the angle down from the top, pi/2 * (curLat + 1) / latitude. The first
				// ring therefore sits just below the pole, and the last ring sits at pi/2, where y
				// = 0.
				float sigma = Mathf.PI / 2 * latitudeFactor;
				float sigSin = Mathf.Sin(sigma);
				float sigCos = Mathf.Cos(sigma);

				for (int curLong = 0; curLong <= _longitudes; curLong++)
				{
					float longitudeFactor = (1f * curLong) / _longitudes;
					float theta = Mathf.PI * longitudeFactor + rotateOffset;

					float thetaSin = Mathf.Sin(theta);
					float thetaCos = Mathf.Cos(theta);

					Vector3 pVertice = new Vector3(sigSin * thetaCos, sigCos, sigSin * thetaSin);
					pVertice *= r;

					// Indices are offset by one to skip the pole. Ring curLat fills indices curLat
					// * (longitude + 1) + 1 through curLat * (longitude + 1) + longitude + 1.
					var ind = curLong + curLat * (_longitudes + 1) + 1;

					vertColor[ind] = getColor(latitudeFactor);

					normals[ind] = pVertice.normalized;
					// u follows latitude and v follows longitude.
					uv[ind] = new Vector2(latitudeFactor, longitudeFactor);
					pVertice.z *= depthScale;
					vert[ind] = pVertice;
				}
			}

			// create triangles
			int nbTriangles = vertexCount;
			int nbIndexes = nbTriangles * 2;
			int nbIndices = nbIndexes * 3; // 3 verts per triangle

			int[] triangles = new int[nbIndices];
			int cur = 0;

			// A fan from the pole at index 0 to the first ring, whose indices run from 1 to
			// longitude + 1.
			for (int curLong = 0; curLong < _longitudes; curLong++)
			{
				triangles[cur++] = curLong + 2;
				triangles[cur++] = curLong + 1;
				triangles[cur++] = 0;
			}

			// Each pair of neighbouring rings forms a band of quads with two triangles per quad;
			// latitude - 1 bands join the latitude rings.
			for (int lat = 0; lat < _latitudes - 1; lat++)
			{
				for (int lon = 0; lon < _longitudes; lon++)
				{
					var current = lon + lat * (_longitudes + 1) + 1;
					var next = current + _longitudes + 1;
					triangles[cur++] = current;
					triangles[cur++] = current + 1;
					triangles[cur++] = next + 1;

					triangles[cur++] = current;
					triangles[cur++] = next + 1;
					triangles[cur++] = next;
				}
			}

			mesh.vertices = vert;
			mesh.normals = normals;
			mesh.colors = vertColor;
			mesh.uv = uv;
			mesh.triangles = triangles;
			mesh.RecalculateBounds();
			mesh.Optimize();
		}
	}
}
