/*
 * Shows or hides a fresco image for one branch, based only on the fresco collectable quest. Awake
 * displays it at once if that quest is already completed. Otherwise Awake leaves it hidden and
 * subscribes to QuestManager.onQuestComplete. The handler displays it when that quest completes
 * for this branch, then unsubscribes itself.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class FrescoHud : BaseMonoBehaviour
	{
		[Serializable]
		public class AnimParams
		{
			public static readonly int hidden = Animator.StringToHash("hidden");
			public static readonly int displayed = Animator.StringToHash("displayed");

			public Animator animator;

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

		/// <summary>
		/// Initially Hidden, so the goToState(Hidden) call in Awake plays no animation.
		/// </summary>
		private State state = State.Hidden;

		public AnimParams animParams = default(AnimParams);

		protected override void Awake()
		{
			dummy_Awake();
			if (GameSave.current.isCompleted(Quest.BranchCollectableFresco, branchId))
			{
				goToState(State.Displayed);
				return;
			}
			goToState(State.Hidden);
			QuestManager.onQuestComplete+=onQuestComplete;
		}

		private void onQuestComplete(Quest _quest, BranchId _branch)
		{
			// Other quests and other branches are ignored.
			if (_quest == Quest.BranchCollectableFresco && _branch == branchId)
			{
				goToState(State.Displayed);
				QuestManager.onQuestComplete-=onQuestComplete;
			}
		}

		private void goToState(State _state)
		{
			if (_state != state)
			{
				state = _state;
				switch (state)
				{
				case State.Displayed:
					animParams.playState(AnimParams.displayed);
					break;
				case State.Hidden:
					animParams.playState(AnimParams.hidden);
					break;
				}
			}
		}

		protected override void OnDestroy()
		{
			dummy_OnDestroy();
			// Removing a handler that was never added, or was already removed, leaves a C# event
			// unchanged, so this is fine on every path.
			QuestManager.onQuestComplete-=onQuestComplete;
		}
	}
}
