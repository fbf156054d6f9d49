/*
 * Each LateUpdate rewrites the euler angles through the z helper with eulerAngle, overriding
 * earlier rotation that frame.
 */
using ZaltaTia;
using UnityEngine;

namespace ZaltaTia.Seasons {
public abstract class FeedbackForceAngle : BaseMonoBehaviour {

	public float eulerAngle;

	protected override void LateUpdate() {
		base.dummy_LateUpdate();
		transform.eulerAngles = transform.eulerAngles.z(eulerAngle);
	}
}
}
