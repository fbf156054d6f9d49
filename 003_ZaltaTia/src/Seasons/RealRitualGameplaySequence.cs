/*
 * Runs the hub's final ritual as a chain of steps. goToStep records a step and either starts that
 * step's coroutine or moves on at once, and each coroutine calls goToStep for the next step when
 * its cutscene ends. The chain starts only from a HubStartRealRitual event, while nothing has
 * started and the save strictly matches realRitualAvailable. It then goes through ritual, bear
 * conclusion, credits, dream portal and done. The ritual step streams in region E3 and drives the
 * glade's nest sequence through Manager.gameplay.glade, polling isInSequence. The steles block
 * their spirit display for the whole run, and the final step marks the second ritual complete.
 */
using System.Collections;
using Swing;
using ZaltaTia;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class RealRitualGameplaySequence : BaseMonoBehaviour, IEventListener<GameplayAreaEvent>
	{
		public RitualStele ritualStele;
		public QuestProgressEvaluator realRitualAvailable;
		
        [SerializeField]
        [Tooltip("The cutscene where the real ritual occurs")]
        [Interface(typeof(ICutscene))]
        private MonoBehaviour m_ritualCutscene;
        public ICutscene ritualCutscene
        {
            get { return (ICutscene)m_ritualCutscene; }
        }

        [SerializeField]
        [Tooltip("The cutscene where the bear conclude")]
        [Interface(typeof(ICutscene))]
        private MonoBehaviour m_bearConclusionCutscene;
        public ICutscene bearConclusionCutscene
        {
            get { return (ICutscene)m_bearConclusionCutscene; }
        }
        
        
		[SerializeField]
		[Interface(typeof(ICutscene))]
		[Tooltip("The credits moving over the scene")]
		private MonoBehaviour m_creditsCutscene;
		public ICutscene creditsCutscene
		{
			get { return (ICutscene)m_creditsCutscene; }
		}
		
		public CutsceneCamera creditsCameraCutscene;
		
        [SerializeField]
        [Interface(typeof(ICutscene))]
        [Tooltip("Cutscene that shows that there is more thing to do")]
        private MonoBehaviour m_teaseGladePortalCutscene;
        public ICutscene teaseGladePortalCutscene
        {
            get { return (ICutscene)m_teaseGladePortalCutscene; }
        }
		
		[SerializeField]
        [Interface(typeof(ICutscene))]
        [Tooltip("Cutscene that shows the glade portal opening in hub")]
        private MonoBehaviour m_openGladePortalCutscene;
        public ICutscene openGladePortalCutscene
        {
            get { return (ICutscene)m_openGladePortalCutscene; }
        }

		[Tooltip("the stele resent in the hub")]
        public SteleStone[] steleStones;
		
		/// <summary>
		/// The credits camera stays inactive until the credits step enables it.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			creditsCameraCutscene.gameObject.SetActive(false);
		}

		private Step step;
		public enum Step
		{
			NotStarted,
			ReachRitualStele,
			Ritual,
			BearConclusion,
			Credits,
			OutroFox,
			Dream,
			DreamOpenPortal,
			DreamTeasePortal,
			Done
		}
		/// <summary>
		/// A request for the current step is ignored. ReachRitualStele and Dream start no
		/// coroutine: they do only the stele block or the portal choice, then recurse straight into
		/// the next step.
		/// </summary>
		private void goToStep(Step _step)
		{
			if (_step == this.step)
				return;
			this.step = _step;
			switch (step)
			{
			case Step.ReachRitualStele:
				foreach (var steleStone in this.steleStones)
				{
					steleStone.blockSpiritDisplayBegin();
				}
				goToStep(Step.Ritual);
				break;
			case Step.Ritual:
				StartCoroutine(ritualCoroutine());
				break;
			case Step.BearConclusion:
				StartCoroutine(bearConclusionCoroutine());
				break;
			case Step.Credits:
				StartCoroutine(creditsCoroutine());
				break;
			case Step.OutroFox:
				StartCoroutine(outroFoxCoroutine());
				break;
            case Step.Dream:
                // Exactly four completed dream collectables open the portal; any other count shows
                // the tease.
                goToStep(GameSave.current.countCompleted(Quest.BranchCollectableDream) == 4 ? Step.DreamOpenPortal : Step.DreamTeasePortal);
                break;
			case Step.DreamOpenPortal:
				this.StartCoroutine(openPortalCoroutine());
				break;
            case Step.DreamTeasePortal:
                this.StartCoroutine(teasePortalCoroutine());
                break; 
			case Step.Done:
				// Final step: ends player AI control, records the second ritual as completed and
				// lets each stele show spirits again.
				var player = Manager.main.player;
				player.ai.endControl();
				QuestManager.setCompleted(Quest.Part2Ritual);
				foreach (var steleStone in this.steleStones)
				{
					steleStone.blockSpiritDisplayEnd();
				}
				break;
			}
		}
		
		private IEnumerator openPortalCoroutine()
		{
			this.openGladePortalCutscene.play();
			while (this.openGladePortalCutscene.isPlaying)
				yield return Wait.forNextFrame;
			Manager.ui.fade.fadeIn(1f, true);
			goToStep(Step.Done);
		}
		
		private IEnumerator teasePortalCoroutine()
		{
			this.teaseGladePortalCutscene.play();
			while (this.teaseGladePortalCutscene.isPlaying)
				yield return Wait.forNextFrame;
			Manager.ui.fade.fadeIn(1f, true);
			goToStep(Step.Done);
		}

		private IEnumerator outroFoxCoroutine()
		{
			// Streams in the glade pages and waits for them, plus one frame, before using
			// Manager.gameplay.glade.
			var gladePage = Manager.gameplay.global.getGameplayPageDependency(GameplayPageDependencyId.Glade);
			gladePage.ensureLoaded();
			while (!gladePage.allLoaded())
			{
				yield return Wait.forNextFrame;
			}
			yield return Wait.forNextFrame;
			var glade = Manager.gameplay.glade;
			glade.doRevealFoxGuardianSequence();
			while (glade.isInSequence)
				yield return Wait.forNextFrame;
			Manager.ui.fade.fadeIn(1f, true);
			goToStep(Step.Dream);
		}
		
		private IEnumerator creditsCoroutine()
		{
			PlayerController player = Manager.main.player;
			// The player is held under AI control with limited input for the whole credits run and
			// released afterwards.
			player.ai.beginControl(PlayerAI.Mode.WaitWithLimitedControls);
			creditsCameraCutscene.gameObject.SetActive(true);
			// The credits cutscene starts only after the fade-out completes.
			yield return Manager.ui.fade.fadeOut(1f, true);
			creditsCutscene.play();
			while (creditsCutscene.isPlaying)
			{
				yield return Wait.forNextFrame;
			}
			QuestManager.setCompleted(Quest.Credits);
			creditsCameraCutscene.gameObject.SetActive(false);
			player.ai.endControl();
			goToStep(Step.Dream);
		}
		
		private IEnumerator bearConclusionCoroutine()
		{
			this.bearConclusionCutscene.play();
			while (this.bearConclusionCutscene.isPlaying)
				yield return Wait.forNextFrame;
			goToStep(Step.Credits);
		}
		
		private IEnumerator ritualCoroutine()
		{
			this.ritualCutscene.play();
			while (this.ritualCutscene.isPlaying)
				yield return Wait.forNextFrame;
			
			// After the ritual cutscene, a loading screen covers the transition to region E3.
			Manager.ui.loadingScreen.show(false, true);
			
			yield return Manager.streaming.transitionToRegion(null, RegionId.E3);
			yield return Wait.forSeconds(1f);
			
			// Manager.gameplay.glade is set only by the glade's OnEnable, so the glade must be
			// active after the transition. The coroutine then waits until the glade returns to
			// idle and unloads E3 again.
			var glade = Manager.gameplay.glade;
			glade.doSeedRevealFoxGuardianNestSequence();
			while (glade.isInSequence)
				yield return Wait.forNextFrame;
			
			Manager.streaming.ensureUnloaded(RegionId.E3);

			yield return Wait.forSeconds(1f);
			Manager.ui.fade.fadeIn(1f, true);
			
			goToStep(Step.BearConclusion);
		}

		void IEventListener<GameplayAreaEvent>.onEvent(GameplayAreaEvent _event)
		{
			// Ignored once any step has begun, for any other event type, or when the save does not
			// strictly match the availability evaluator.
			if (this.step != Step.NotStarted)
				return;
			if (_event.eventType != GameplayAreaEvent.EventType.HubStartRealRitual)
				return;
			if (!this.realRitualAvailable.matchesCurrentSaveStrict)
				return;
			goToStep(Step.ReachRitualStele);
		}
	}
}
