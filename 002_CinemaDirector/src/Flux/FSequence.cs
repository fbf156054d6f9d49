using UnityEngine;
using ZaltaTia.Seasons;

namespace Flux
{
	/// <summary>
	/// The game's side of a sequence: once played through play, the CutsceneManager pauses, skips
	/// and speeds it until it ends.
	/// </summary>
	public partial class FSequence : ICutscene
	{
		[Tooltip("can the player skip this sequence by holding skip")]
		public bool skipable = true;

		private float playbackSpeedFactor;

		#region ICutscene
		public CutsceneContext context { get; set; }

		/// <summary>
		/// A paused sequence still counts as playing, so the manager keeps it to unpause it.
		/// </summary>
		public bool isPlaying
		{
			get { return IsPlaying || IsPaused; }
		}

		public bool isSkipable()
		{
			return skipable;
		}

		public void play()
		{
			Play();
			Manager.cutscene.registerCutscenePlay(this);
		}

		public void pause()
		{
			Pause();
		}

		public void unpause()
		{
			if (IsPaused)
			{
				Resume();
			}
		}

		/// <summary>
		/// Plays from the last frame: every event runs and finishes at once, and the sequence ends on
		/// the next frame.
		/// </summary>
		public void skip()
		{
			Play(Length);
		}

		public void stop()
		{
			Stop();
		}

		/// <summary>
		/// Each unit of factor doubles the speed set on the sequence: 1 plays twice as fast, -1 at half
		/// speed, 0 as set.
		/// </summary>
		public void setPlaybackSpeedFactor(float _factor)
		{
			Speed *= Mathf.Pow(2f, _factor - playbackSpeedFactor);
			playbackSpeedFactor = _factor;
		}
		#endregion
	}
}
