/*
 * A component that deactivates its own game object as soon as it wakes.
 */
using UnityEngine;

namespace ZaltaTia
{
	public abstract class UIBuildNumber : BaseMonoBehaviour
	{
		protected override void Awake() {
			base.Awake();
			
			this.gameObject.SetActive(false);
		}
		
	}
}
