using UnityEngine;

using ZaltaTia.Seasons;

namespace CinemaDirector {
  /// <summary>
  /// The game's side of a cutscene: once played through play, the CutsceneManager pauses, skips
  /// and speeds it until it ends.
  /// </summary>
  public partial class Cutscene : ICutscene {
    [Tooltip("can the player skip this cutscene by holding skip")]
    public bool skipable = true;

    float playbackSpeedFactor;

    #region ICutscene
    public CutsceneContext context { get; set; }

    /// <summary>
    /// A paused cutscene still counts as playing, so the manager keeps it to unpause it.
    /// </summary>
    public bool isPlaying {
      get { return State != CutsceneState.Inactive; }
    }

    public bool isSkipable() {
      return skipable;
    }

    public void play() {
      Play();
      Manager.cutscene.registerCutscenePlay(this);
    }

    public void pause() {
      Pause();
    }

    public void unpause() {
      if (State == CutsceneState.Paused) {
        Play();
      }
    }

    public void skip() {
      Skip();
    }

    public void stop() {
      Stop();
    }

    /// <summary>
    /// Each unit of factor doubles the speed set on the cutscene: 1 plays twice as fast, -1 at half
    /// speed, 0 as set.
    /// </summary>
    public void setPlaybackSpeedFactor(float _factor) {
      PlaybackSpeed *= Mathf.Pow(2f, _factor - playbackSpeedFactor);
      playbackSpeedFactor = _factor;
    }
    #endregion
  }
}
