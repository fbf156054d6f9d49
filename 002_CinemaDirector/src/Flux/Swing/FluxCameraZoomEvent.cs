/*
 * An empty FEvent subclass that adds no fields or behaviour.
 */
using Flux;
using UnityEngine;

namespace Flux.Swing
{
	[FEvent("Swing/Camera Zoom")]
	public class FluxCameraZoomEvent : FEvent
	{
	}
}
