using UnityEngine;
using Swing;

#if UNITY_EDITOR
#endif

namespace  ZaltaTia.Seasons
{

	public class SeasonFogParametersBlender:SeasonFogParameters
	{
		public static SeasonFogParametersBlender createEmpty()
		{
			var blender = new SeasonFogParametersBlender
			{
				autumn = new FogParameters{},
				spring = new FogParameters{},
				summer = new FogParameters{},
				winter = new FogParameters{},
			};

			return blender;
		}
	}
	
}
