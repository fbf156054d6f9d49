using System.Collections.Generic;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Plays the feedback controller of one or more soundscapes as one instance whose emitters are
	/// the soundscapes' shape emitters. Conditions are tracked, so a quest or season change can
	/// start or stop its feedbacks. A controller with background music waits while another music
	/// plays: the audio manager starts it later through onDeferredPlay.
	/// </summary>
	public class SoundscapePlayer : IFeedbackShapeEmitterContainer
	{
		private readonly List<Soundscape> soundscapes = new List<Soundscape>();
		private FeedbackPlayerInstance instance;
		private bool pendingPlay;

		public bool isEmpty { get { return soundscapes.Count == 0; } }

		/// <summary>
		/// A play waiting for the music slot counts as playing, so its soundscape can still stop it.
		/// </summary>
		public bool isPlaying { get { return pendingPlay || (instance != null && instance.isPlaying()); } }

		private FeedbackController feedbackController { get { return soundscapes[0].feedbackController; } }

		public void add(Soundscape _soundscape)
		{
			soundscapes.addOnce(_soundscape);
			_soundscape.soundscapePlayer = this;
			if (instance != null)
			{
				instance.relinkEmitters();
			}
		}

		public void remove(Soundscape _soundscape)
		{
			soundscapes.Remove(_soundscape);
			_soundscape.soundscapePlayer = null;
			if (instance != null && !isEmpty)
			{
				instance.relinkEmitters();
			}
		}

		public void play()
		{
			if (isEmpty || isPlaying)
			{
				return;
			}

			if (feedbackController.hasAnyBackgroundMusic && Manager.audio.isAnyBackgroundMusicPlaying)
			{
				pendingPlay = true;
				Manager.audio.addToPendingBackgroundMusicPlay(this);
				return;
			}

			playNow();
		}

		public void onDeferredPlay()
		{
			if (!pendingPlay)
			{
				return;
			}

			pendingPlay = false;
			if (!isEmpty)
			{
				playNow();
			}
		}

		private void playNow()
		{
			if (instance == null)
			{
				instance = new FeedbackPlayerInstance(this, null, soundscapes[0]);
			}

			// Finished instances are dropped before a new one starts.
			instance.update();
			instance.tryPlay(feedbackController, FeedbackPlayMode.ConditionChangesTrack);
		}

		public void stop(bool _instant)
		{
			if (pendingPlay)
			{
				pendingPlay = false;
				Manager.audio.cancelPendingBackgroundMusicPlay(this);
			}

			if (instance != null)
			{
				instance.stopAll(_instant);
			}
		}

		public void updatePlayStopOnCondition()
		{
			if (instance != null)
			{
				instance.updatePlayStopOnCondition();
			}
		}

		#region IFeedbackShapeEmitterContainer

		int IFeedbackShapeEmitterContainer.count { get { return soundscapes.Count; } }

		IFeedbackShapeEmitter IFeedbackShapeEmitterContainer.emitter(int _index)
		{
			return soundscapes[_index].shapeEmitter;
		}

		#endregion
	}
}
