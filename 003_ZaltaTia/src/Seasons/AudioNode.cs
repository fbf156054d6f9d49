using System;

using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Serializable so that node lists are stored inside the AudioNodes asset.
	/// </summary>
	[Serializable]
	public class AudioNode
	{
		//---
		//---
		// parameters handling
		//---
		//---
		public					bool						enabled				{ get { return isEnabled; }				set { isEnabled = value; } }
		/// <summary>
		/// Serialized but hidden, so it is edited only through the enabled property.
		/// </summary>
		[SerializeField][HideInInspector]
		protected				bool						isEnabled			= true;							// if enabled, automatically play audio if parent object is enabled

		/// <summary>
		/// Used in audio nodes icon list to identify each audio node
		/// </summary>
		public					string						friendly			{ get { return friendlyName; }			set { friendlyName			= value; } }
		/// <summary>
		/// The default is empty, so nodes have no name in the icon list until one is set.
		/// </summary>
		[SerializeField][HideInInspector]
		protected				string						friendlyName		= "";							// friendly name in icon list view

		//---
		//---
		// nodes
		//---
		//---
		// See AudioNodeType
		//	- Start to create an 'intro' to the sound
		//	- Loop for the player sound, can be looped
		//	- Stop to stop the sound with a 'ending' sound
		public					AudioNodeType				type;								// 'Start', 'Loop' or 'Stop' node

		/// <summary>
		/// if externalUpdateHandling is true, the call is delegated to a specific script handling. Otherwise we have to call AudioManager.update() after the nodes is played. 
		/// </summary>
		[EnableGroup(false)]
		public					bool						externalUpdateHandling	= true;

		// per node
		[AdditionnalInfo(AdditionnalInfo.Type.AudioClipDetails)]
		public					AudioClip[]					clips;
		/// <summary>
		/// The selection mode relies on lastClipID to know which clip to avoid or to follow.
		/// </summary>
		[Tooltip("RandomNoRepeat: choose a random clip in the list on the first play (avoid selecting the last clip).\nSequential: choose the next clip in the list on the first play.\nRandomNoRepeatEachLoop: choose a random clip in the list when the loop ends (avoid selecting the last clip)")]
		public					ClipSelectionMode			clipSelectionMode;

		/// <summary>
		/// The true and false markers bracket the fields that belong to each toggle.
		/// </summary>
		[EnableGroup(true)]
		public					bool						useFade				= false;
		public					bool						linearFade			= false;
		/// <summary>
		/// Fade times are in milliseconds. Speeds for the pitch curve are in seconds.
		/// </summary>
		public					float						fadeInMs			= 0;		// [ms]
		[EnableGroup(false)]
		public					float						fadeOutMs			= 0;		// [ms]

		[Tooltip("If set, the duration constraint will occurs after potential fade in.\nOnce waited for the duration, a potential fade out will be triggered.\nExample: fadeIn 50ms + durationConstraint 200ms + fadeOut 50ms will take 300ms to complete, not 200ms!")]
		[EnableGroup(true)]
		public					bool						useDurationConstraint	= false;
		// Range1 combined with Range2 gives a min - max duration range
		public					float						durationConstraintRange1Ms = 0f;		// [ms]
		[EnableGroup(false)]
		public					float						durationConstraintRange2Ms = 0f;		// [ms]

		[EnableGroup(true)]
		public					bool						useOffset			= false;
		// Range1 combined with Range2 gives a min - max offset range
		public					float						offsetStartRange1Ms	= 0f;		// [ms]
		[EnableGroup(false)]
		public					float						offsetStartRange2Ms	= 0f;		// [ms]

		[EnableGroup(true)]
		public					bool						useDelay			= false;
		// Range1 combined with Range2 gives a min - max delay range
		public					float						delayStartRange1Ms	= 0f;		// [ms]
		[EnableGroup(false)]
		public					float						delayStartRange2Ms	= 0f;		// [ms]

		/// <summary>
		/// The range allows negative values. A Unity AudioSource with negative pitch plays in
		/// reverse.
		/// </summary>
		[Range(-3, 3)]
		public					float						pitchMin			= 1;
		[Range(-3, 3)]
		public					float						pitchMax			= 1;

		// if 'usePitchCurve', can be used instead of 'pitchMin' and 'pitchMax'.
		// If 'useFade', start is from fadeInMs duration, stop from fadeOutMs.
		// Otherwise use 'internalUpdateSpeed'.
		// Speed is expected to be in seconds.
		[EnableGroup(true)]
		public					bool						usePitchCurve		= false;
		public					AnimationCurve				pitchCurve;
		public					float						internalUpdateSpeed;
		/// <summary>
		/// Per the tooltip, this mode is read only when externalUpdateHandling is off.
		/// </summary>
		[Tooltip("To be considered, this variable needs 'externalUpdateHandling' to be OFF.\n\n* BasedOnInternalSpeed: progression in pitch curve is base on the variable 'internalUpdateSpeed'.\n\n* BasedOnAttenuation: progression based on attenuation: full attenuated is left of the curve, full hearable is right of the curve. Interpolated between.\n\n* BasedOnFade: progression based on fade: fadeIn cover the left-middle part of the curve, fadeOut the middle-right part. In between we stay in the middle of the curve.\n")]
		public					PitchInternalHandlingMode	pitchInternalHandlingMode;

		/// <summary>
		/// Linear gain from 0 to 1. Values above 1 cannot be set from the inspector.
		/// </summary>
		[Range(0 ,1)]
		public					float						volume				= 1.0f;

		/// <summary>
		/// -1 stands for no clip played yet. The field is private and lacks SerializeField, so
		/// Unity does not save it and it is back to -1 after a load.
		/// </summary>
		private					int							_lastClipID			= -1;
		public					int							lastClipID			{ get { return _lastClipID; } set { _lastClipID = value; } }

		
		//---
		//---
		// Enums
		//---
		//---

		/// <summary>
		/// Sound played when track is started
		/// Allow to fade out in volume (User feedback begin)
		/// </summary>
		public enum AudioNodeType
		{
			Start,
			Loop,
			Stop
		}

		public enum AttenuationMode
		{
			SmoothSinus,
			Linear
		}
		
		/// <summary>
		/// How to select a random (or not) audio clips
		/// </summary>
		public enum ClipSelectionMode
		{
			RandomNoRepeat,
			Sequential,
			RandomNoRepeatEachLoop
		}

		public enum PitchInternalHandlingMode
		{
			BasedOnInternalSpeed,
			BasedOnAttenuation,
			BasedOnFade
		}
	}
}
