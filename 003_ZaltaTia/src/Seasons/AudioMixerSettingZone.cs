using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Trigger for switching from one mixer snapshot to another.
    /// Only works if the zone is a rect transform, since its overlap is computed by checking if the rect touches.
    /// </summary>
    public abstract class AudioMixerSettingZone : BaseMonoBehaviour
    {
        [Tooltip("The snapshot to blend to / from if entering / exiting the zone. Shared between zone")]
        public UnityEngine.Audio.AudioMixerSnapshot snapshot;
        [Tooltip("the zone has no limits")]
        public bool unbounds;

        /// <summary>
        /// Overlap with this zone is computed from this rect's bounds.
        /// </summary>
        [Header("internal")]
        [Tooltip("The rect transform used to compute overlap")]
        public RectTransform rectTransform;

        /// <summary>
        /// Registering on enable and unregistering on disable keeps only active zones in the audio
        /// manager's list.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            Manager.audio.register(this);
        }


        protected override void OnDisable()
        {
            base.OnDisable();
            Manager.audio.unregister(this);
        }
    }

}
