/*
 * A post-process step that records its work into a command buffer, from source to destination.
 */
using UnityEngine.Rendering;

namespace ZaltaTia.Seasons
{
	public interface ICommandBufferPostProcess
	{
		void onRenderImage(CommandBuffer _cb, RenderTargetIdentifier _source, RenderTargetIdentifier _destination);
	}
}
