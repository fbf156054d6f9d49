/*
 * On Awake, reparents this object under the assigned bone's transform while keeping its world
 * position. bone must be set before Awake runs.
 */
using ZaltaTia;
using UnityEngine;



namespace Swing.PatchAnimation
{
	public abstract class AttachToBone : BaseMonoBehaviour
	{
		public PuppetBone bone;

		protected override void Awake()
		{
			base.Awake();
			transform.SetParent(bone.transform, true);
		}

	}

}
