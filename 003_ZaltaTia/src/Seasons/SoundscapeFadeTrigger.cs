/*
 * Fades a set of soundscapes in or out when triggered. It fires on its own TriggerData events, or,
 * when useTriggerId is set, only through a static call that names its id. Enabled instances sit in
 * a shared static list used for that lookup. A session archive records that a fade was sent. That
 * record lets Start replay a fade-in and keeps one-shot triggers from firing again.
 */
using InControl;
using System;
using System.Collections.Generic;
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class SoundscapeFadeTrigger : Trigger, IEventListener<TriggerData>, IArchiveClient
	{
		public FadeType fadeType;
		public Soundscape[] soundscapes;
		public bool useTriggerId;

		[DependsOn("useTriggerId")]
		public TriggerSoundscapeId triggerId;

		public bool triggerEverytime = true;

		private int triggerCount = 0;

		public enum FadeType
		{
			In,
			Out
		}

		public enum TriggerSoundscapeId
		{
			None,

			Forest_TravelSpline_1,
			Forest_TravelSpline_2,
			Forest_TravelSpline_3,

			Forest_Bumper_1,
			Forest_Bumper_2,
			Forest_Bumper_3,

			Forest_Jellyfish_1,
			Forest_Jellyfish_2,

			Swamp_CrawlerExplosion,

			River_TravelSpline_1,
			River_TravelSpline_2,
			River_TravelSpline_3,

			Mountain_FlyingPine_Up,
			Mountain_FlyingPine_Down,

			Foliage_Locust_1,
			Foliage_Locust_2,
			Foliage_Locust_3,
			Foliage_Locust_4,
			Foliage_Locust_5,
			Foliage_Locust_6,

			GuardianEncounterB,

			Forest_JellyStone_1,
			Forest_JellyStone_2,
			Forest_JellyStone_3,

			Tallgrass_To_Background_1,
		}

		/// <summary>
		/// Holds enabled instances only, since OnEnable adds and OnDisable removes, so a disabled
		/// trigger cannot be reached by id.
		/// </summary>
		private static readonly List<SoundscapeFadeTrigger> triggers = new List<SoundscapeFadeTrigger>();

		public static void onTriggerEvent(TriggerSoundscapeId _triggerId)
		{
			// None is the default id of every unassigned trigger, so it is ignored rather than
			// matched.
			if(_triggerId == TriggerSoundscapeId.None)
				return;

			foreach(var t in triggers)
			{
				if(t.triggerId == _triggerId)
				{
					t.onTriggerEvent();
					// Only the first enabled trigger with a matching id fires; any later
					// duplicates are skipped.
					break;
				}
			}
		}

		private void register()
		{
			// Prevents a second entry if OnEnable runs again without an OnDisable in between.
			if(triggers.Contains(this))
				return;

			triggers.Add(this);
		}

		private void unregister()
		{
			triggers.Remove(this);
		}

		#region Archive

		private class Archive : SessionArchive<bool> { }

		private readonly Archive archive = new Archive();

		BaseArchive IArchiveClient.archive
		{
			get
			{
				return archive;
			}
		}

		#endregion

		#region Messaging

		protected override void Awake()
		{
			base.Awake();

			// Marks each listed soundscape as driven by a trigger of this fade direction.
			switch(this.fadeType)
			{
				case FadeType.In:
					foreach(var s in this.soundscapes)
					{
						s.useFadeInTrigger = true;
					}
					break;
				case FadeType.Out:
					foreach(var s in this.soundscapes)
					{
						s.useFadeOutTrigger = true;
					}
					break;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			register();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			unregister();
		}

		protected override void Start()
		{
			base.dummy_Start();
			initState();
		}

		#endregion

		#region State

		private void initState()
		{
			// A fade already sent this session is replayed on Start for fade-in only; fade-out
			// triggers do nothing here.
			if(archive.hasSession && archive.session)
			{
				switch(fadeType)
				{
					case FadeType.In:
						sendTriggerEvent();
						break;
				}
			}
		}

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			// Id-driven triggers ignore their own trigger events and fire only through the static
			// onTriggerEvent.
			if(useTriggerId)
				return;

			onTriggerEvent();
		}

		private void onTriggerEvent()
		{
			// With triggerEverytime off, either the archived session flag or a non-zero
			// triggerCount blocks any further firing.
			if(!triggerEverytime && archive.hasSession && archive.session)
				return;

			if(!triggerEverytime && triggerCount > 0)
				return;

			bool sent = sendTriggerEvent();

			// The session flag and count change only when at least one soundscape accepted the
			// fade.
			if(sent)
			{
				archive.session = true;
				++triggerCount;
			}
		}

		private bool sendTriggerEvent()
		{
			bool sent = false;

			switch(this.fadeType)
			{
				case FadeType.In:
					foreach(var s in this.soundscapes)
					{
						// The non-short-circuit |= still calls every soundscape, and the result is
						// true if any returned true; for example, false, true, false gives true.
						sent |= s.onFadeInTriggerEnter();
					}
					break;
				case FadeType.Out:
					foreach(var s in this.soundscapes)
					{
						sent |= s.onFadeOutTriggerEnter();
					}
					break;
			}

			return sent;
		}

		#endregion
	}
}
