using UnityEngine.Rendering;
namespace ZaltaTia
{
	/// <summary>
	/// A struct that contains a name and a render target used for command buffer implementation where a specific render target needs to be provided.
	/// </summary>
	public struct TemporaryRenderTargetIdentifier
	{
		public readonly int nameID;
		public readonly RenderTargetIdentifier rti;

		public static implicit operator RenderTargetIdentifier(TemporaryRenderTargetIdentifier _tempRTI)
		{
			return _tempRTI.rti;
		}

		public static implicit operator int(TemporaryRenderTargetIdentifier _tempRTI)
		{
			return _tempRTI.nameID;
		}

		public TemporaryRenderTargetIdentifier(int _nameID)
		{
			nameID = _nameID;
			// Built from the same id through RenderTargetIdentifier's int conversion, so both
			// implicit conversions name one target.
			rti = nameID;
		}

		public static implicit operator TemporaryRenderTargetIdentifier(int _nameID)
		{
			return new TemporaryRenderTargetIdentifier( _nameID );
		}
	}
}
