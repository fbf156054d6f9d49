/*
 * Each frame, in the editor as well as in play, publishes this object's position and its x and z
 * scales as global shader values for curve deformation.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	[ExecuteInEditMode]
	public abstract class RenderCurveDeformation : BaseMonoBehaviour
	{
		[Range(0.25f,2f)]
		public float xScale = 1f;
		[Range(0.25f,2f)]
		public float zScale = 1f;
		protected override void Update ()
		{
			base.Update();
			Shader.SetGlobalVector(ShaderID._CurveDeformationPivot, transform.position);
			Shader.SetGlobalFloat(ShaderID._CurveDeformationScaleX, xScale);
			Shader.SetGlobalFloat(ShaderID._CurveDeformationScaleZ, zScale);
		}
	}
}
