/*
 * Describes one feedback as a ScriptableObject. It holds a list of conditional entries, each with
 * audio, prefab, camera and rumble data and its own material, progress and season filters. It also
 * holds settings that FeedbackInstance and FeedbackPlayer read: trigger mode, attachment, emitter
 * tag, controllers to stop, frame delay and context flags.
 */
using UnityEngine;
using Swing.Editor;
using ZaltaTia.Seasons;
using Swing;

namespace ZaltaTia
{
	public abstract class FeedbackController : BaseScriptableObject
	{
		public enum TriggerMode {
			Unlimited,
			Once,
			OneAtATime,
			OnePerFrame,
		}
		
		/// <summary>
		/// Bit n of this mask stands for Context value n, because hasContext shifts 1 by the
		/// Context value. For example, OnlyPlayOne (2) tests bit 1&lt;&lt;2 = 4.
		/// </summary>
		[System.Flags]
		public enum ContextMask {
			InstantInit = 1 << 0,
		}
		
		public enum Context {
			InstantInit,
			EmitOnlyOnMovingEmitters,
			OnlyPlayOne,
		}
		
		[System.Serializable]
		public class ConditionalFeedback
		{
			[Flatten(false)]
			public FeedbackData feedbackData;
			
			public FeedbackMaterial[] contactMaterialFilter;
			
			public QuestProgressEvaluator progressEvaluator;
			public bool mute;
			/// <summary>
			/// All bits are set by default, so every season passes the filter.
			/// </summary>
			public SeasonMask seasonFilter = (SeasonMask)~0;
		}
		
		public ConditionalFeedback[] feedbacks;
		[Space(15f)]
		
		public TriggerMode triggerMode = TriggerMode.Unlimited;
		
		public bool attachToEmitter;
		public bool keepRotationIfAttach;
		public FeedbackEmitterTag emitterTag;
		/// <summary>
		/// FeedbackInstance.play stops each of these on the same player instance before it starts
		/// its own parts.
		/// </summary>
		public FeedbackController[] stopControllers;
		/// <summary>
		/// When above 0, FeedbackPlayer.play(controller) defers by this many frames; the overload
		/// that takes a position ignores it.
		/// </summary>
		public int frameDelay;
		
		public bool emitOnlyOnMovingEmitters;
		
		[Tooltip("If multiple feedbacks are defined, only the first one whose conditions are a match will be played")]
		public bool onlyPlayOne;
		
		public ContextMask contextMask;
		
		/// <summary>
		/// Scans every entry and skips those without audio; it returns true on the first audio of
		/// type BackgroundMusic.
		/// </summary>
		public bool hasAnyBackgroundMusic {
			get {
				foreach(var feedback in feedbacks) {
					if(feedback.feedbackData.audio && feedback.feedbackData.audio.type == AudioNodes.Type.BackgroundMusic)
						return true;
				}
				return false;
			}
		}
		
		public bool hasContext(Context _context) {
			return BitMaskUtility.hasFlag((int)this.contextMask, 1<<(int)_context);
		}
		
		
		public bool ignoreProgressConditionOnce { get; set; }
	}
}
