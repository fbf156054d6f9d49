/*
 * Extends the UI Mask component without adding any members.
 */
using UnityEngine.UI;

namespace ZaltaTia.Seasons {
	public abstract class VisibilityMask : Mask {
		
	}
}
