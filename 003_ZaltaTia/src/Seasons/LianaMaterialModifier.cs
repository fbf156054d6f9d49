/*
 * Fills a material property block from a Liana: its transition length and distance, its two
 * brightness values, the full length of its renderer's ribbon, and its propagation direction.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	[DisallowMultipleComponent]
	[MaterialModifier.MaterialModifier("Liana", 112)]
	public abstract class LianaMaterialModifier : MaterialModifier.BaseKnownMaterialModifier, MaterialModifier.IMaterialModifier
	{
		public Liana liana;
		void MaterialModifier.IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			_block.SetFloat(ShaderID._TransitionLength, liana.propagationTransitionLenght);
			_block.SetFloat(ShaderID._TransitionDistance, liana.corruptionDistance);
			_block.SetFloat(ShaderID._CorruptBrightness, liana.corruptBrightness);
			_block.SetFloat(ShaderID._UncorruptBrightness, liana.uncorruptBrightness);
			_block.SetFloat(ShaderID._FullDistance, liana.lianaRenderer.ribbon.totalLength);
			// Sends 1 when propagationBaseToTip is set and 0 otherwise.
			_block.SetFloat(ShaderID._PropagationOrderLerp, liana.propagationBaseToTip ? 1 : 0);
		}

		bool MaterialModifier.IMaterialModifier.isMultiSeason    => false;
		bool MaterialModifier.IMaterialModifier.allowHideInInspector => true;
	}
}
