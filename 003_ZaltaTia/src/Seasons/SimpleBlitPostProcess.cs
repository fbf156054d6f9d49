/*
 * Passes the camera image through unchanged by blitting the source straight to the destination.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class SimpleBlitPostProcess : BaseMonoBehaviour
	{
        protected override void OnRenderImage(RenderTexture _source, RenderTexture _destination)
        {
            Graphics.Blit(_source, _destination);
        }
	}
}
