using UnityEngine;

namespace Tellelia.Geometry
{
	/// <summary>
	/// A water surface the renderer draws: nearest surfaces first, each binding its own shader
	/// parameters before drawing.
	/// </summary>
	public interface IRenderWater
	{
		float evaluateRenderPriority(Camera _camera, Vector3 _renderPos);
		void bindSurfaceParameters();
		bool useSoftPass { get; }
	}
}
