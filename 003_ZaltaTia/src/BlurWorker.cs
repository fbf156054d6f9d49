/*
 * Enumerations for rendering setup. They cover how far a blur reaches across slices, which
 * Gaussian blur variant to use, how a render target gets depth and stencil, and what role a render
 * target plays. No value is set explicitly, so each enum counts up from zero.
 */
namespace ZaltaTia
{		
	//================================================================================
	//		
	public enum BlurScope
	{
		None,
		SingleSlice,
		PreviousSlices,
	}
}

namespace ZaltaTia
{		
	//================================================================================
	//		
	public enum BlurType
	{
		StandardGauss,
		SgxGauss
	}
}

namespace ZaltaTia
{		
	//================================================================================
	//		
	public enum RenderTargetDepthType
	{
		Auto,
		None,
		DepthOnly,	
		DepthAndStencil
	}
}

namespace ZaltaTia
{		
	//================================================================================
	//		
	public enum RenderTargetType
	{
		LightBuffer,
		FogVolumeBuffer,
		FrameBuffer,
		BlurBuffer,
		MaskBuffer,
		RenderTexture,
		ZPrepass,
	}
} 
