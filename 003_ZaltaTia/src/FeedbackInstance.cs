/*
 * Represents one playing occurrence of a ConditionalFeedback on a FeedbackPlayerInstance. The
 * constructor either takes a custom emitter built from a context or picks emitters from the player
 * instance. play then starts the audio body, the spawned prefab, the camera shake and the rumble.
 * stop ends them instantly or gracefully, while destroy and onDone return the custom emitter to
 * FeedbackCustomEmitter. The instance also acts as the emitter container for its AudioBody,
 * exposing either the custom emitter or the linked list. The playing flag pairs each play with a
 * stop.
 */
using UnityEngine;
using System.Collections.Generic;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	using FeedbackPrefab = ZaltaTia.Seasons.FeedbackPrefab;

	public class FeedbackInstance : IFeedbackShapeEmitterContainer
	{
		public FeedbackController feedbackController { get; private set; }
		public FeedbackController.ConditionalFeedback conditionalFeedback { get; private set; }
		
		private FeedbackPlayerInstance playerInstance { get; set; }
		/// <summary>
		/// When set, this replaces the emitter list everywhere: in linkEmitters, in play and in the
		/// container members.
		/// </summary>
		private IFeedbackShapeEmitter customEmitter;
		private readonly List<IFeedbackShapeEmitter> emitters = new List<IFeedbackShapeEmitter>();
		private AudioBody audioBody;
		private FeedbackPrefab prefabInstance;
		private RumbleManager.Rumble rumble;
		private CameraShakeInstance cameraShakeInstance;
		
		private bool playing = false;
		/// <summary>
		/// The frame of the last play, compared by isPlayingSinceFrame.
		/// </summary>
		private int playFramecount = 0;
		
		public FeedbackInstance(FeedbackController _feedbackController, FeedbackController.ConditionalFeedback _conditionalFeedback, FeedbackPlayerInstance _playerInstance, FeedbackCustomEmitterContext _customEmitterContext = null) {
			this.feedbackController = _feedbackController;
			this.conditionalFeedback = _conditionalFeedback;
			this.playerInstance = _playerInstance;
			
			if(_customEmitterContext != null) {
				this.customEmitter = FeedbackCustomEmitter.getCustomEmitter(_customEmitterContext);
			}
			
			linkEmitters();
		}
		
		/// <summary>
		/// Selection order: nothing when a custom emitter exists or the player has no emitters, and
		/// the single emitter whatever its tag. Otherwise it takes the tag matches, falls back to
		/// the first default emitter, and then falls back to all emitters. For example, with three
		/// emitters where none matches and the second is default, only the second is kept.
		/// </summary>
		private void linkEmitters() {
			if(this.customEmitter != null)
				return;
			
			var playerEmitters = this.playerInstance.emitters;
			if(playerEmitters.count == 0)
				return;
			if(playerEmitters.count == 1) { // If only one, no filtering
				this.emitters.Add(playerEmitters.emitter(0));
				return;
			}
			
			// Keep only the ones with a matching tag (in case we want to filter)
			var emitterTag = this.feedbackController.emitterTag;
			if(emitterTag) {
				for(int i=0; i<playerEmitters.count; i++) {
					var emitter = playerEmitters.emitter(i);
					if(emitter.matchTag(emitterTag))
						this.emitters.Add(emitter);
				}
			}
			
			if(this.emitters.Count == 0) {
				// Fallback on default if none was found (in case the tag fail)
				for(int i=0; i<playerEmitters.count; i++) {
					var emitter = playerEmitters.emitter(i);
					if(emitter.defaultEmitter) {
						this.emitters.Add(emitter);
						break;
					}
				}
				
				// Fallback on all the emitters if there is no default defined
				if(this.emitters.Count == 0) {
					for(int i=0; i<playerEmitters.count; i++)
						this.emitters.Add(playerEmitters.emitter(i));
				}
			}
		}
		
		/// <summary>
		/// Clears the list first so that it reflects the player's current emitters instead of
		/// adding to the old ones.
		/// </summary>
		public void relinkEmitters() {
			this.emitters.Clear();
			linkEmitters();
		}
		
		/// <summary>
		/// Calls made while already playing are ignored. The stop controllers run before any part
		/// of this feedback starts.
		/// </summary>
		public void play(FeedbackPlayMode _playMode) {
			if(this.playing)
				return;
			this.playFramecount = Time.frameCount;
			this.playing = true;
			
			if(!this.feedbackController.stopControllers.isNullOrEmpty()) {
				foreach(var stopFeedbackController in this.feedbackController.stopControllers) {
					this.playerInstance.stop(stopFeedbackController, false);
				}
			}
			
			var feedbackData = conditionalFeedback.feedbackData;
			if(feedbackData.audio) {
				// The audio body receives this instance as its emitter container and the entry's
				// season filter.
				audioBody = new AudioBody(feedbackData.audio, this, this.conditionalFeedback.seasonFilter, _playMode);
				audioBody.play();
			} else
				audioBody = null;
			
			if(feedbackData.prefab) {
				var prefab = feedbackData.prefab;
				var attach = feedbackController.attachToEmitter;
				
				var emitter = this.customEmitter ?? this.emitters[0];
				var emitterTransform = emitter.transform;
				
				// When attached, zero position and unit scale are relative to the emitter as
				// parent; otherwise the emitter's world position and lossy scale are used.
				var prefabPosition = attach ? Vector3.zero : emitterTransform.position;
				var prefabParent = attach ? emitterTransform : null;
				var prefabScale = attach ? Vector3.one : emitter.transform.lossyScale;
				
				prefabInstance = Manager.feedback.spawnPrefab(
						prefab, 
						prefabPosition, 
						prefabScale, 
						playerInstance.owner, 
						prefabParent, 
						feedbackController,
						feedbackController.keepRotationIfAttach
				);
				
				if(prefabInstance) {
					prefabInstance.handleShapeEmitter(emitter);
					if(emitter.visual.handleContactOrientation) {
						var gameMaterialSolver = this.playerInstance.gameMaterialSolver;
						if(gameMaterialSolver != null && gameMaterialSolver.hasOrientation)
							prefabInstance.handleOrientation(gameMaterialSolver.upOrientation);
					}
					if(emitter.visual.handleFacing)
						prefabInstance.handleFacing(emitter.transform.lossyScale.x > 0.5f);
					if(emitter.visual.handleSpeed)
						prefabInstance.handleSpeed(emitter.speed);
				}
			}
			
			if(feedbackData.camera) {
				cameraShakeInstance = Manager.camera.play(this.conditionalFeedback.feedbackData.camera);
			}
			
			if(feedbackData.rumble) {
				rumble = Manager.rumble.play(this.conditionalFeedback.feedbackData.rumble);
			}
		}
		
		/// <summary>
		/// Nothing is stopped here: the audio is detached and the prefab is reparented, so both
		/// keep running.
		/// </summary>
		public void detach(Transform _newParent) {
			if(audioBody != null)
				audioBody.detach();
			if(prefabInstance)
				prefabInstance.transform.parent = _newParent;
		}
		
		public void destroy() {
			if(audioBody != null) {
				audioBody.destroy();
				audioBody = null;
			}
			if(prefabInstance) {
				prefabInstance.destroy();
				prefabInstance = null;
			}
			
			if(this.customEmitter != null) {
				FeedbackCustomEmitter.releaseCustomEmitter(this.customEmitter);
				this.customEmitter = null;
			}
		}
		
		/// <summary>
		/// Releases only the custom emitter, whereas destroy also destroys the audio and the
		/// prefab.
		/// </summary>
		public void onDone() {
			// Called on destroy or detach
			
			if(this.customEmitter != null) {
				FeedbackCustomEmitter.releaseCustomEmitter(this.customEmitter);
				this.customEmitter = null;
			}
		}
		
		/// <summary>
		/// An instant stop destroys the prefab; otherwise the prefab's own stop lets it finish, for
		/// example through FeedbackAnimation's disappear state. Audio and prefab references are
		/// cleared so that a later play starts fresh.
		/// </summary>
		public void stop(bool _instant) {
			if(!this.playing)
				return;
			this.playing = false;
				
			if(audioBody != null) {
				audioBody.stop(_instant);
				audioBody = null;
			}
			if(prefabInstance) {
				if(_instant)
					prefabInstance.destroy();
				else
					prefabInstance.stop();
				prefabInstance = null;
			}
			
			if(rumble != null)
				Manager.rumble.stop(rumble);
			if(cameraShakeInstance != null)
				Manager.camera.stop(ref cameraShakeInstance);
		}
		
		/// <summary>
		/// True only if the last play happened exactly on the given frame and something is still
		/// running.
		/// </summary>
		public bool isPlayingSinceFrame(int _framecount) {
			if(this.playFramecount != _framecount)
				return false;
			return this.isPlaying();
		}
		
		/// <summary>
		/// A prefab counts as playing for as long as its reference is alive under Unity's object
		/// check. Rumble is not consulted.
		/// </summary>
		public bool isPlaying() {
			if(audioBody != null && audioBody.isPlaying())
				return true;
			if(prefabInstance)
				return true;
			if(cameraShakeInstance != null && cameraShakeInstance.isPlaying())
				return true;
			return false;
		}
		
		/// <summary>
		/// Only the audio body is affected; without audio this setter does nothing.
		/// </summary>
		public float attenuation { set {
			if(audioBody != null)
				audioBody.attenuation = value;
		}}
		
		/// <summary>
		/// Reports 1 when a custom emitter exists, and emitter() then returns it whatever the
		/// index.
		/// </summary>
		int IFeedbackShapeEmitterContainer.count { get { return (this.customEmitter != null) ? 1 : this.emitters.Count; }}
		IFeedbackShapeEmitter IFeedbackShapeEmitterContainer.emitter(int _index) { return this.customEmitter ?? this.emitters[_index]; }
		
		
		public void sendEvent(EventData _event) {
			if(prefabInstance)
				prefabInstance.gameObject.sendEvent(_event);
		}
	}
}
