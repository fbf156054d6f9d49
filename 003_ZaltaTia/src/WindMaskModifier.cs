/*
 * Writes a power value and a channel colour mask into a material property block. Each selected
 * channel flag sets the matching red, green or blue component to 1.
 */
using System;
using UnityEngine;

namespace ZaltaTia {
	public static class ChannelMaskExtensions {
		/// <summary>
		/// Example: One and Three together give (1, 0, 1), with alpha 1 kept from black.
		/// </summary>
		public static Color getColorMask(this WindMaskChannel _this) {
			Color _result = Color.black;
			if((_this & WindMaskChannel.One) != 0) {
				_result.r = 1f;
			}
			if((_this & WindMaskChannel.Two) != 0) {
				_result.g = 1f;
			}
			if((_this & WindMaskChannel.Three) != 0) {
				_result.b = 1f;
			}

			return _result;
		}
	}

	public abstract class WindMaskModifier : MaterialModifier.BaseKnownMaterialModifier, MaterialModifier.IMaterialModifier {
		public WindMaskChannel channel = WindMaskChannel.One;
		
		[Range(0, 1), SerializeField, VisibleOn("showPowerField", false)]
		private float _power;
	    public float power {
		    get => _power;
		    set {
			    // Only a change beyond approximate equality requests a rebuild, so writing the
			    // same value again each frame requests none.
			    if(!_power.approx(value)) {
				    _power = value;
				    requestRebuild();
			    }
		    }
	    }

		[UsedImplicitly]
		private bool showPowerField => !(this is WindMaskDynamicModifier);

		void MaterialModifier.IMaterialModifier.fillBlock(MaterialPropertyBlock _block) {
			_block.SetFloat(ShaderID._Power, _power);
			_block.SetVector(ShaderID._ChannelMask, channel.getColorMask());
		}

	}
}
