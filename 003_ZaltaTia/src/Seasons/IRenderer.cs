/*
 * Exposes a renderer's MaterialPropertyBlock so it can be read or replaced.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public interface IRenderer
	{
		MaterialPropertyBlock propertyBlock { get; set; }
	}
}
