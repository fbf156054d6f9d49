/*
 * Base for components that change a feedback effect through one apply call.
 */
using UnityEngine;
using Object = UnityEngine.Object;
namespace ZaltaTia.Seasons {
public abstract class FeedbackModifier : BaseMonoBehaviour {
public abstract void apply();
}
}
