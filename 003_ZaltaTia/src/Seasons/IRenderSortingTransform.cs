/*
 * Something whose render sorting follows a transform that can be read and replaced.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public interface IRenderSortingTransform
	{
		Transform sortingTransform { get; set; }
	}
}
