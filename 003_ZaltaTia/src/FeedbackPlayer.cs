/*
 * Holds the shape emitters of a feedback source and creates a single FeedbackPlayerInstance on
 * first use, to which most methods forward. play either calls tryPlay directly, waits frameDelay
 * frames in a coroutine, or uses a custom-emitter context at a given position. Update ticks the
 * instance and then clears the per-frame marker list. OnDestroy passes the parent transform to the
 * instance's detach.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	/// <summary>
	/// Attach on the object that is the source of feedback.
	/// It contains the emitter objects.
	/// </summary>
	public abstract class FeedbackPlayer : BaseMonoBehaviour, IFeedbackShapeEmitterContainer {
		
		/// <summary>
		/// Stored as BaseMonoBehaviour so it can be serialized. The Interface attribute restricts
		/// it in the inspector, and the getter casts it, which throws if the object does not
		/// implement IGameMaterialSolver.
		/// </summary>
		[UnityEngine.Serialization.FormerlySerializedAs("gameMaterialSolver")]
		[Interface(typeof(IGameMaterialSolver), ObjectRefType.SceneObject)]
		public BaseMonoBehaviour m_gameMaterialSolver;
		public IGameMaterialSolver gameMaterialSolver { get { return (IGameMaterialSolver)this.m_gameMaterialSolver; }}
		
		public List<FeedbackShapeEmitter> emitters; // list of all emitters, instantiable, and feedback find assoc from "controller" is there.
		
		private FeedbackPlayerInstance m_playerInstance;
		/// <summary>
		/// Created on first access with this component as emitter container and owner, then reused;
		/// the getter never returns null.
		/// </summary>
		private FeedbackPlayerInstance playerInstance { get {
			return m_playerInstance ?? (m_playerInstance = new FeedbackPlayerInstance(this, this.gameMaterialSolver, this));
		}}
		
		protected override void OnDestroy() {
			base.OnDestroy();
			this.playerInstance.detach(transform.parent);
		}
		
		/// <summary>
		/// Uses a custom-emitter context at the given position and ignores frameDelay.
		/// </summary>
		public void play(FeedbackController _feedbackController, Vector3 _position) {
			if(!_feedbackController)
				return;
			this.playerInstance.tryPlay(_feedbackController, FeedbackPlayMode.Default, new FeedbackCustomEmitterContext {
				feedbackPlayer = this,
				position = _position,
			});
		}
		
		public void play(FeedbackController _feedbackController) {
			if(!_feedbackController)
				return;
			
			if(_feedbackController.frameDelay > 0) {
				StartCoroutine(play(_feedbackController, _feedbackController.frameDelay));
				return;
			}
			
			this.playerInstance.tryPlay(_feedbackController, FeedbackPlayMode.Default);
		}
		
		/// <summary>
		/// The target frame is fixed at start: started on frame 100 with a delay of 3, it plays on
		/// the first resume at frame 103 or later. Like any coroutine, it is dropped if this
		/// component is disabled or destroyed first.
		/// </summary>
		private IEnumerator play(FeedbackController _feedbackController, int _frameDelay) {
			int playFrame = Time.frameCount + _frameDelay;
			
			while(true) {
				if(Time.frameCount >= playFrame) {
					this.playerInstance.tryPlay(_feedbackController, FeedbackPlayMode.Default);
					break;
				}
				yield return null;
			}
		}
		
		public void stop(FeedbackController _feedbackController, bool _instant = false) {
			this.playerInstance.stop(_feedbackController, _instant);
		}
		
		public void stopAll(bool _instant = false) {
			this.playerInstance.stopAll(_instant);
		}
		
		public void sendEvent(FeedbackController _feedbackController, EventData _event) {
			this.playerInstance.sendEvent(_feedbackController, _event);
		}
		
		public bool isPlayingAnything { get {
			return this.playerInstance != null && this.playerInstance.isPlaying();
		}}
		
		
		public bool isPlaying(FeedbackController _feedbackController) {
			return this.playerInstance.isPlaying(_feedbackController);
		}
		
		public bool isPlayingAnyBackgroundMusic() {
			return this.playerInstance.isPlayingAnyBackgroundMusic();
		}
		
		public void stopBackgroundMusicPlay() {
			this.playerInstance.stopBackgroundMusicPlay();
		}
		
		public void attenuate(FeedbackController _feedbackController, float _attenuation) {
			if(this.playerInstance == null)
				return;
			this.playerInstance.attenuate(_feedbackController, _attenuation);
		}
		
		/// <summary>
		/// Also forgets the markers seen this frame, so they can fire again.
		/// </summary>
		public void clear() {
			this.playerInstance.clear();
			if(this.feedbackMarkerThisFrame != null)
				this.feedbackMarkerThisFrame.Clear();
		}
		
		protected override void Update() {
			base.Update();
			
			this.playerInstance.update();
			
			// Cleared after the instance update, so each marker reaches listeners at most once
			// between two Updates.
			if(this.feedbackMarkerThisFrame != null)
				this.feedbackMarkerThisFrame.Clear();
		}
		
		int IFeedbackShapeEmitterContainer.count { get { return this.emitters.Count; } }
		IFeedbackShapeEmitter IFeedbackShapeEmitterContainer.emitter(int _index) { return this.emitters[_index]; }
		
		
		private List<FeedbackMarker> feedbackMarkerThisFrame;
		public System.Action<FeedbackMarker> onFeedbackMarker;
		
		/// <summary>
		/// Ignored when nobody listens. The list is created lazily, and a marker already reported
		/// since the last clear is dropped.
		/// </summary>
		public void onFeedbackMarkerEvent(FeedbackMarker _feedbackMarker) {
			if(this.onFeedbackMarker == null)
				return;
			if(this.feedbackMarkerThisFrame == null)
				this.feedbackMarkerThisFrame = new List<FeedbackMarker>();
			if(this.feedbackMarkerThisFrame.Contains(_feedbackMarker))
				return;
			this.feedbackMarkerThisFrame.Add(_feedbackMarker);
			this.onFeedbackMarker(_feedbackMarker);
		}
	}
}
