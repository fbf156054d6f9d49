/*
 * Shows or hides a seed through Animator triggers and keeps whether it is visible as a persistent
 * bool in its archive. On Start, initState picks the first state. Quest evaluators that strictly
 * match the current save force Visible or Invisible; otherwise a stored archive value wins;
 * otherwise startState is used. Every accepted state change rewrites the archive.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class SpiritSeed : BaseMonoBehaviour, IArchiveClient
	{
		public enum Type
		{
			SpiritWorld,
			RealWorld
		}

		public Type type;

		public enum State
		{
			Invalid,
			Visible,
			Invisible,
		}

		public QuestProgressEvaluator skipToVisible;
		public QuestProgressEvaluator skipToLeftForGlade;
		public State startState = State.Visible;

		public AnimParam animParam;
		[Serializable]
		public class AnimParam
		{
			public Animator animator;
			public static int invisibleInstant = Animator.StringToHash("invisible instant");
			public static int visible = Animator.StringToHash("visible");
			public static int visibleInstant = Animator.StringToHash("visible instant");
		}

		/// <summary>
		/// Defaults to Invalid, so the first goToState to Visible or Invisible always applies,
		/// while a startState of Invalid leaves the seed untouched.
		/// </summary>
		private State state;

		#region Archive
		BaseArchive IArchiveClient.archive { get { return archive; } }
		private readonly Archive archive = new Archive();
		private class Archive : PersistentArchive<bool> { }

		private void readArchive()
		{
			if (!archive.hasPersistent)
				return;
			goToState(archive.persistent ? State.Visible : State.Invisible);
		}

		private void writeArchive()
		{
			archive.persistent = state == State.Visible;
		}
		#endregion

		private void goToState(State _state, bool _instant = false)
		{
			// Repeated requests are ignored, so the trigger is not set again and the archive is
			// not rewritten.
			if (_state == state)
				return;
			state = _state;

			switch (_state)
			{
				case State.Visible:
					animParam.animator.gameObject.SetActive(true);
					animParam.animator.SetTrigger(_instant ? AnimParam.visibleInstant : AnimParam.visible);
					break;
				case State.Invisible:
					animParam.animator.gameObject.SetActive(true);
					// Invisible always uses the instant trigger, whatever _instant is.
					animParam.animator.SetTrigger(AnimParam.invisibleInstant);
					break;
			}

			writeArchive();
		}

		private void initState()
		{
			if (skipToVisible.matchesCurrentSaveStrict)
			{
				goToState(State.Visible);
				return;
			}
			else if (skipToLeftForGlade.matchesCurrentSaveStrict)
			{
				goToState(State.Invisible);
				return;
			}
			if (archive.hasPersistent)
			{
				readArchive();
			}
			else
			{
				goToState(startState);
			}
		}

		protected override void Start()
		{
			base.dummy_Start();
			initState();
		}

		public void CS_TriggerHideInstant()
		{
			// Does nothing outside play mode.
			if (!Application.isPlaying)
				return;
			goToState(State.Invisible, true);
		}

		public void CS_TriggerAppearInstant()
		{
			if (!Application.isPlaying)
				return;
			goToState(State.Visible, true);
		}

		public void CS_TriggerAppear()
		{
			if (!Application.isPlaying)
				return;
			goToState(State.Visible);
		}
	}
}
