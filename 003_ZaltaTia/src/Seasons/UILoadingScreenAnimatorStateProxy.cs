/*
 * Binds UILoadingScreen's AnimatorState values to animator states for listener callbacks.
 */
using UnityEngine;

using ZaltaTia;
using ZaltaTia.Seasons;

namespace ZaltaTia.Seasons
{
    public abstract class UILoadingScreenAnimatorStateProxy : BaseAnimatorStateIdProxy<UILoadingScreen.AnimatorState, UILoadingScreenAnimatorStateProxy>
    {
    }
}
