/*
 * Runs a collectable dream nest: trigger enter and exit move it between Idle and Ready, and a yap
 * while Ready starts a coroutine. That coroutine fades out, plays the nest cutscene, loads region
 * E1, and plays a season-specific arrival cutscene. It then marks the branch's dream quest
 * completed, plays the portal cutscene when conditions hold, and returns the player to where they
 * stood. Start puts an already completed nest straight into Consumed without feedback.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class DreamNest : BaseMonoBehaviour, IArchiveClient, IEventListener<TriggerData>, IEventListener<YapStim>
	{	
		private enum State {
			/// <summary>
			/// Invalid is the default value of state, so Start's first goToState is always applied.
			/// </summary>
			Invalid,
			Idle,
			Ready,
			Consuming,
			Consumed
		}
		
		
		[Header("internal")]
		public Trigger trigger;
		public Phantom phantom;
		/// <summary>
		/// The cutscene is held as a MonoBehaviour so the inspector can store it; the Interface
		/// attribute restricts it to ICutscene, and the cast happens on each read.
		/// </summary>
		[Interface(typeof(ICutscene))][SerializeField] internal MonoBehaviour m_cutscene;
		ICutscene cutscene => (ICutscene) m_cutscene;
		
		public FeedbackPlayer feedbackPlayer;
		public DreamNestFeedbackBank bank;
		public BranchId branchId;

		private readonly Archive archive = new Archive();
		BaseArchive IArchiveClient.archive => this.archive;
		State state;
		
		[Serializable]
		public class AnimParams {
			public Animator animator;
			public void setTrigger(int _hash) {
				animator.SetTrigger(_hash);
			}
			public void playState(int _hash) {
				animator.Play(_hash);
			}
			public static readonly int idle = Animator.StringToHash("idle");
			public static readonly int ready = Animator.StringToHash("ready");
			public static readonly int consumedState = Animator.StringToHash("consumed");
		}

		public AnimParams animParams;


		/// <summary>
		/// Same-state requests return early. Consuming has no case, so entering it changes only the
		/// state, and trigger and yap events then do nothing because they act only in Idle and
		/// Ready.
		/// </summary>
		void goToState(State state, bool instant = false)
		{
			if (state == this.state) {
				return;
			}
			this.state = state;
			switch (this.state) {
				case State.Idle:
					this.animParams.setTrigger(AnimParams.idle);
					this.feedbackPlayer.stop(this.bank.waitYap);
					break;
				case State.Ready:
					this.animParams.setTrigger(AnimParams.ready);
					this.feedbackPlayer.play(this.bank.waitYap);
					break;
				case State.Consumed:
					// Jumps straight to the consumed animation state instead of firing a trigger,
					// so an instant restore shows the final pose at once; sounds play only when
					// not instant.
					this.animParams.playState(AnimParams.consumedState);
					if (!instant) {
						this.feedbackPlayer.stop(this.bank.waitYap);
						this.feedbackPlayer.play(this.bank.reactYap);
					}
					break;
			}
		}
		
		protected override void Start() {
			base.Start();
			this.trigger.sendMessageRoot = this.gameObject;
			this.phantom.sendMessageRoot = this.gameObject;
			this.goToState(
				GameSave.current.isCompleted(
					Quest.BranchCollectableDream, 
					this.branchId) ? 
					State.Consumed : State.Idle, true);
		}
		
		void IEventListener<TriggerData>.onEvent(TriggerData _event) {
			switch (_event.state) {
				case TriggerData.State.Enter:
					switch (this.state) {
						case State.Idle:
							this.goToState(State.Ready);
							break;
					}
					break;
				case TriggerData.State.Exit:
					switch (this.state) {
						case State.Ready:
							this.goToState(State.Idle);
							break;
					}
					break;
			}
		}

		void IEventListener<YapStim>.onEvent(YapStim _event) {
			switch (this.state) {
				case State.Ready:
					switch (_event.state) {
						case StimEventState.Enter:
							base.StartCoroutine(this.dreamSequence());
							break;
					}
					break;
			}
		}
		
		IEnumerator dreamSequence(bool _skipCutscene = false) {
			archive.persistent = true;
			var player = Manager.main.player;
			player.ai.beginControl(PlayerAI.Mode.Wait);

			// From here, further yaps and trigger exits are ignored while the sequence runs.
			goToState(State.Consuming);
			Manager.ui.fade.fadeOut(1, true, null, false, UIFadeEffect.Type.BlackFade);
			while (Manager.ui.fade.fading) {
				yield return Wait.forNextFrame;
			}
			// The position is taken after the fade and before deactivation, so the teleport at the
			// end returns the player there.
			var restorePos = player.transform2D.position;
			player.setInactive();
			if (cutscene != null && !_skipCutscene) {
				cutscene.play();
				while (cutscene.isPlaying) {
					yield return Wait.forNextFrame;
				}
			}

			
			this.goToState(State.Consumed);
			var foreground = Manager.render.getSlice(RenderSliceID.Foreground1);
			if (foreground != null) {
				foreground.skipRendering = false;
			}

			// The first argument is true only for branches B and D.
			Manager.ui.loadingScreen.show(this.branchId == BranchId.B || this.branchId == BranchId.D, true);


			
			// Waits for the streaming transition to region E1 to finish before hiding the loading
			// screen.
			yield return Manager.streaming.transitionToRegion(null, RegionId.E1);
			
			Manager.ui.loadingScreen.hide();

			yield return Wait.forSeconds(.5f);
			
			var piouPiouInHub = getPiouPiouArrivalInHubCutscene();
                        		if(piouPiouInHub != null) {
                        			piouPiouInHub.play();
                        			while (piouPiouInHub.isPlaying) {
                        				yield return Wait.forNextFrame;
                        			}
                        		}
			
			// Marked completed before the count check below, so this nest counts toward the four.
			QuestManager.setCompleted(Quest.BranchCollectableDream, this.branchId);
			
			// The portal cutscene plays only when the ritual quest is completed and exactly four
			// dreams are completed, for example when the fourth nest is collected after the
			// ritual.
			if (GameSave.current.isCompleted(
				Quest.Part2Ritual, BranchId.InvalidOrUnset) && 
			    GameSave.current.countCompleted(Quest.BranchCollectableDream) == 4) {
				var openPortalCutscene = Manager.gameplay.hub.realRitualSequence.openGladePortalCutscene;
				openPortalCutscene.play();
				while (openPortalCutscene.isPlaying) {
					yield return Wait.forNextFrame;
				}
			}
			
			
			player
			       .teleportTo(restorePos, null, true, true, true, 
				       20, true, true);
			player.ai.endControl();
			
			Manager.ui.fade.fadeIn(1, true, null, false, UIFadeEffect.Type.BlackFade);
			// E1 is unloaded unless it is the player's current region.
			if (Manager.main.playerRegionId != RegionId.E1) {
				Manager.streaming.ensureUnloaded(RegionId.E1);
			}

		} 
		
		/// <summary>
		/// Maps the branch's season to its arrival cutscene; any other season returns null, and the
		/// sequence skips that step.
		/// </summary>
		ICutscene getPiouPiouArrivalInHubCutscene() {
			var season = this.branchId.associatedSeason();
			switch (season) {
				case Season.Winter:
					return CutsceneManager.getCutscene(CutsceneId.BearPiouPiouInHub);
				case Season.Autumn:
					return CutsceneManager.getCutscene(CutsceneId.CranePiouPiouInHub);
				case Season.Spring:
					return CutsceneManager.getCutscene(CutsceneId.EelPiouPiouInHub);
				case Season.Summer:
					return CutsceneManager.getCutscene(CutsceneId.CicadaPiouPiouInHub);
				default:
					return null;
			}
		}
			
		
		private class Archive : PersistentArchive<bool> { }
	}
}
