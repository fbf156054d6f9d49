/*
 * Names the audio mixers; None is 1000, apart from 0 to 4.
 */
namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum AudioMixerType
	{
		Sfx,
		Soundscape,
		Ambient,
		Voice,
		Quartet,

		None = 1000,
	}
	
}
