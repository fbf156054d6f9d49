/*
 * Supplies the straw shader with an inflate strength and the distance band it covers, copied into
 * a MaterialPropertyBlock by fillBlock.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {

	[MaterialModifier.MaterialModifier("Rain Tree",107)]
	[DisallowMultipleComponent]
	public abstract class RainTreeModifier:ZaltaTia.MaterialModifier.BaseKnownMaterialModifier,ZaltaTia.MaterialModifier.IMaterialModifier {
		[SerializeField][Label("Inflate Factor","_InflateFactor")]
		public float inflateFactor;
		[SerializeField][Label("Distance Min Inflate","_DistanceMinInflate")]
		public float distanceMinInflate;
		[SerializeField][Label("Distance Max Inflate","_DistanceMaxInflate")]
		public float distanceMaxInflate;

	#region IMaterialModifier
		/// <summary>
		/// Writes the current field values; RainTree's gather effect updates these fields every
		/// frame and then requests a rebuild.
		/// </summary>
		void MaterialModifier.IMaterialModifier.fillBlock(MaterialPropertyBlock _block) {
			_block.SetFloat(ShaderID._InflateFactor,inflateFactor);
			_block.SetFloat(ShaderID._DistanceMinInflate,distanceMinInflate);
			_block.SetFloat(ShaderID._DistanceMaxInflate,distanceMaxInflate);
		}
		/// <summary>
		/// Returning false marks these values as the same across seasons.
		/// </summary>
		bool MaterialModifier.IMaterialModifier.isMultiSeason {
			get {
				return false;
			}
		}
		bool MaterialModifier.IMaterialModifier.allowHideInInspector {
			get {
				return true;
			}
		}
	#endregion
	}
}
