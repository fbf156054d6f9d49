/*
 * Plays one main track and one ambient track through the audio manager, keeping a handle to each
 * so that a new request stops the previous one first. The component disables itself in Awake, so
 * it acts only through calls to its play and stop methods.
 */
using UnityEngine;
using Engine = ZaltaTia.Seasons;


namespace ZaltaTia.Seasons
{
	public abstract class AudioBackgroundMusicPlayer : BaseMonoBehaviour
	{
		protected		AudioSource[]	audioSources		= new AudioSource[]{ null, null };
		protected		int				fadingTo			= -1;
		protected		int				fadingFrom			= -1;
		protected		int				playing				= -1;

		protected		float			timeFade			= 0;
		protected		float			timeFadeElapsed		= 0;
		
		private		AudioManager.AudioNodesHandler	lastPlayingTrackH;
		private		AudioManager.AudioNodesHandler	lastPlayingAmbiantTrackH;

		protected override void Awake()
		{
			dummy_Awake();

			enabled = false;
		}

		public	void	playTrack(AudioNodes _track, bool _stopIfAlreadyPlaying)
		{
			// With _stopIfAlreadyPlaying false, a track the manager already reports as playing is
			// left alone; otherwise the last main track stops and this one starts again.
			if (false == _stopIfAlreadyPlaying && isTrackPlaying(_track))
			{
				return ;
			}

			stopTrack();

			lastPlayingTrackH = Engine.Manager.audio.play(_track, false, null, null);
		}
		public	void	playAmbiantTrack(AudioNodes _track, bool _stopIfAlreadyPlaying)
		{
			if (false == _stopIfAlreadyPlaying && isTrackPlaying(_track))
			{
				return ;
			}

			stopAmbiantTrack();

			lastPlayingAmbiantTrackH = Engine.Manager.audio.play(_track, false, null, null);
		}
		public	void	stopAmbiantTrack()
		{
			if (null != lastPlayingAmbiantTrackH)
			{
				Engine.Manager.audio.stop(ref lastPlayingAmbiantTrackH, false, false);
			}
		}
		public	bool	isTrackPlaying(AudioNodes _node)
		{
			return Engine.Manager.audio.isPlaying(_node);
		}
		public	void	stopTrack()
		{
			if (null != lastPlayingTrackH)
			{
				Engine.Manager.audio.stop(ref lastPlayingTrackH, false, false);
			}
		}
	}
}
