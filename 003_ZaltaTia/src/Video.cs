using System;
using UnityEngine;
using UnityEngine.Events;

#if !UNITY_4_6
namespace ZaltaTia {
	[Serializable]
	public class NativeVideoTexture {
	}

	//================================================================================
	//
	public abstract class Video : BaseScriptableObject {		

		//--------------------------------------------------------------------------------
		[Header("Unity")] 
		public MovieTexture unityVideo;

		//--------------------------------------------------------------------------------		
		public void init() {			
		}

		public void destroy() {
		}
		
		//--------------------------------------------------------------------------------
		public void play(MonoBehaviour _coroutineOwner) {
			unityVideo.Play();
		}

		public void stop() {
			unityVideo.Stop();
		}

		//--------------------------------------------------------------------------------		
		public bool isPlaying {
			get {return unityVideo.isPlaying;}
		}
		public Texture texture {get {return unityVideo;}}
		
		public bool flipX {get {return false;}} 
		public bool flipY {get {return false;}} 

		public AudioClip audio {get {return unityVideo.audioClip;}}
	}
}
#endif 
