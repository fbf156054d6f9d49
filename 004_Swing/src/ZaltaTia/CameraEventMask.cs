/*
 * Copies the serialized eventMask onto this GameObject's Camera component when Awake runs.
 */
using UnityEngine;

namespace ZaltaTia {

    /** Valorize the camera's event mask */
    public abstract class CameraEventMask : BaseMonoBehaviour {

        public LayerMask eventMask;

        protected override void Awake() {
            GetComponent<Camera>().eventMask = eventMask;
        }
    }

}
