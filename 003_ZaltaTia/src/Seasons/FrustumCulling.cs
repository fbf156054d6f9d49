using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Tests bounds against the planes of the camera given to updateFrustumPlanes. Until a camera
	/// has been given, everything is visible.
	/// </summary>
	public static class FrustumCulling
	{
		static readonly Plane[] planes = new Plane[6];
		static bool hasPlanes;
		static readonly Vector3[] corners = new Vector3[8];

		/// <summary>
		/// Built from the eight corners of the camera's view volume in world space, with the
		/// normals pointing inside.
		/// </summary>
		public static void updateFrustumPlanes(Camera _camera)
		{
			var cameraToWorld = _camera.worldToCameraMatrix.inverse;
			float near = _camera.nearClipPlane;
			float far = _camera.farClipPlane;
			float tan = Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);

			for (int i = 0; i < 2; i++)
			{
				float depth = i == 0 ? near : far;
				float halfHeight = _camera.orthographic ? _camera.orthographicSize : depth * tan;
				float halfWidth = halfHeight * _camera.aspect;
				// View space looks along -z.
				corners[i * 4 + 0] = cameraToWorld.MultiplyPoint(new Vector3(-halfWidth, -halfHeight, -depth));
				corners[i * 4 + 1] = cameraToWorld.MultiplyPoint(new Vector3(halfWidth, -halfHeight, -depth));
				corners[i * 4 + 2] = cameraToWorld.MultiplyPoint(new Vector3(halfWidth, halfHeight, -depth));
				corners[i * 4 + 3] = cameraToWorld.MultiplyPoint(new Vector3(-halfWidth, halfHeight, -depth));
			}

			Vector3 center = Vector3.zero;
			for (int i = 0; i < 8; i++)
				center += corners[i];
			center /= 8f;

			planes[0] = makePlane(0, 1, 2, center);	// near
			planes[1] = makePlane(4, 5, 6, center);	// far
			planes[2] = makePlane(0, 3, 7, center);	// left
			planes[3] = makePlane(1, 2, 6, center);	// right
			planes[4] = makePlane(0, 1, 5, center);	// bottom
			planes[5] = makePlane(3, 2, 6, center);	// top
			hasPlanes = true;
		}

		static Plane makePlane(int _a, int _b, int _c, Vector3 _inside)
		{
			var normal = Vector3.Cross(corners[_b] - corners[_a], corners[_c] - corners[_a]);
			var plane = new Plane(normal, corners[_a]);
			if (plane.GetDistanceToPoint(_inside) < 0f)
				plane = new Plane(-normal, corners[_a]);
			return plane;
		}

		public static bool isVisible(Bounds _bounds)
		{
			if (!hasPlanes)
				return true;

			var center = _bounds.center;
			var extents = _bounds.extents;
			for (int i = 0; i < planes.Length; i++)
			{
				var normal = planes[i].normal;
				float radius = extents.x * Mathf.Abs(normal.x) + extents.y * Mathf.Abs(normal.y) + extents.z * Mathf.Abs(normal.z);
				if (planes[i].GetDistanceToPoint(center) < -radius)
					return false;
			}
			return true;
		}

		/// <summary>
		/// A disabled renderer is never visible.
		/// </summary>
		public static bool isVisible(Renderer _renderer)
		{
			return _renderer.enabled && isVisible(_renderer.bounds);
		}
	}
}
