/*
 * Holds an inspector-assigned array of RenderObject components.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class RenderObjectWaterReflectionOffsetGroup : BaseMonoBehaviour
	{
		public RenderObject[] renderObjectToConfigure;
	}
}
