using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Remaps the frame's colors through the blend of two LUTs.
	/// </summary>
	public static class AmplifyUtility
	{
		static readonly int idLutFrom = Shader.PropertyToID("_LutTex");
		static readonly int idLutTo = Shader.PropertyToID("_LutBlendTex");
		static readonly int idBlend = Shader.PropertyToID("_LutBlend");

		static Material material;

		public static void amplify(Camera _camera, RenderTexture _source, RenderTexture _destination, AmplifyParameters _parameters)
		{
			// Without any LUT the frame is copied unchanged.
			if (_parameters == null || (!_parameters.lutFrom && !_parameters.lutTo))
			{
				Graphics.Blit(_source, _destination);
				return;
			}

			if (!material)
				material = new Material(Shader.Find("Hidden/Seasons/ColorRemap")) { hideFlags = HideFlags.HideAndDontSave };

			material.SetTexture(idLutFrom, _parameters.lutFrom);
			material.SetTexture(idLutTo, _parameters.lutTo);
			material.SetFloat(idBlend, _parameters.blend);
			Graphics.Blit(_source, _destination, material, 0);
		}
	}
}
