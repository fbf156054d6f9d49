/*
 * Shows a fresco for one branch through an Animator, based on saved quest progress. Start jumps
 * straight to the displayed state if the branch's fresco collectable or season quest is already
 * completed. Otherwise the fresco stays hidden until a trigger event completes the collectable
 * quest. That reveal then goes through the configured cutscene if there is one, or else fires the
 * reveal trigger directly.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class Fresco : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		[Serializable]
		public class AnimParams
		{
			public static readonly int hidden = Animator.StringToHash("hidden");
			public static readonly int displayed = Animator.StringToHash("displayed");
			public static readonly int displayTrigger = Animator.StringToHash("reveal");
			public Animator animator;

			public void setTrigger(int _hash)
			{
				animator.SetTrigger(_hash);
			}

			public void playState(int _hash)
			{
				animator.Play(_hash);
			}
		}

		private enum State
		{
			Hidden = 0,
			Displayed = 1
		}

		public BranchId branchId = default(BranchId);

		[Interface(typeof(ICutscene), ObjectRefType.Asset)]
		[SerializeField]
		private MonoBehaviour m_cutsceneRevealFresco = default(MonoBehaviour);

		/// <summary>
		/// Starts as Hidden, so choosing Hidden in Start plays no animation.
		/// </summary>
		private State state = State.Hidden;

		public AnimParams animParams = default(AnimParams);

		public ICutscene cutsceneRevealFresco
		{
			get
			{
				// A null field yields null; a non-null object that does not implement ICutscene
				// throws InvalidCastException.
				return (ICutscene)(object)m_cutsceneRevealFresco;
			}
		}

		protected override void Start()
		{
			dummy_Start();
			bool instant = GameSave.current.isCompleted(Quest.BranchCollectableFresco, branchId) || GameSave.current.isCompleted(Quest.BranchSeason, branchId);
			goToState((!instant) ? State.Hidden : State.Displayed, true);
		}

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			// Ignored while disabled or once the collectable is completed, so repeated triggers
			// neither re-complete the quest nor replay the reveal.
			if (base.enabled && !GameSave.current.isCompleted(Quest.BranchCollectableFresco, branchId))
			{
				QuestManager.setCompleted(Quest.BranchCollectableFresco, branchId, -1);
				if (cutsceneRevealFresco != null)
				{
					cutsceneRevealFresco.play();
				}
				else
				{
					goToState(State.Displayed, false);
				}
			}
		}

		private void goToState(State _state, bool _instant = false)
		{
			// Requests for the current state do nothing, so the reveal trigger fires at most once
			// per change.
			if (_state != state)
			{
				state = _state;
				switch (state)
				{
				case State.Displayed:
					if (_instant)
					{
						animParams.playState(AnimParams.displayed);
					}
					else
					{
						animParams.setTrigger(AnimParams.displayTrigger);
					}
					break;
				case State.Hidden:
					animParams.playState(AnimParams.hidden);
					break;
				}
			}
		}

		/// <summary>
		/// Uses the animated reveal trigger and does nothing if the fresco is already displayed.
		/// </summary>
		public void CS_displayFresco()
		{
			goToState(State.Displayed);
		}
	}
}
