/*
 * Abstract scriptable object holding sorting layer IDs; each OnEnable makes that object the static
 * instance.
 */
using UnityEngine;

namespace ZaltaTia
{
	public abstract class SortingLayerTable : BaseScriptableObject
	{
		public static SortingLayerTable instance;

		public int[] sortingLayerUniqueIDs;

		protected override void OnEnable ()
		{
			dummy_OnEnable();
			instance = this;
		}
	}
}
