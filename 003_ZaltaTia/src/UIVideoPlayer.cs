/*
 * Shows a Video on this object's RawImage. Awake initialises the video and OnDestroy releases it.
 * Start calls play when playOnStart is set. play binds the texture, mirrors the transform as the
 * video's flip flags ask, starts playback and plays any audio track.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZaltaTia {
	//================================================================================
	//
	[RequireComponent(typeof(RawImage))]
	public abstract class UIVideoPlayer : BaseMonoBehaviour {
	
		[Asset]
		public Video video;
		
		public bool playOnStart = true;

		//--------------------------------------------------------------------------------
		override protected void Awake () {
		    base.Awake();

			// The video is set up in Awake so it is ready before play runs from Start.
			video.init();
		}

		override protected void OnDestroy () {
		    base.OnDestroy();
			video.destroy();			
		}

		override protected void Start() {
			base.Start();
			if(playOnStart) {
				play();
			}

		}

		public void play() {
			//-- texture
			RawImage raw = GetComponent<RawImage>();

			raw.texture = video.texture;

			Vector3 scale = transform.localScale;

			// The existing scale is multiplied, so its size is kept and only the sign changes when
			// a flip is asked for.
			scale.x *= video.flipX ? -1 : 1;
			scale.y *= video.flipY ? -1 : 1;

			transform.localScale = scale;

			//--
			video.play(this);

			// A video without an audio clip plays silently.
			if(video.audio) {				
				AudioSource source = GetComponent<AudioSource>();

				if(source) {
					source.clip = video.audio;
					source.Play();
				} else {
					// With no AudioSource on this object, the clip plays through a temporary
					// source placed at the world origin.
					AudioSource.PlayClipAtPoint(video.audio,Vector3.zero);
				}
			}
		}
	}
}
