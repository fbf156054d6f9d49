/*
 * Drives the glade's scripted sequences as a small state machine. Each public do...Sequence
 * method, or a GameplayAreaEvent, calls goToSequence, which records the new state and starts the
 * matching coroutine. The component registers itself as Manager.gameplay.glade while enabled, and
 * that is how other sequences reach it. On Start it runs the intro only when none of the save's
 * skip conditions hold. The cutscene and spirit-loading coroutines set the state back to None when
 * they finish, so callers poll isInSequence to wait for them. The intro coroutine does not reset
 * the state: it stays in RunIntro until the intro event moves it to LoadSpirit.
 */
using System.Collections;
using Swing;
using ZaltaTia;
using UnityEngine;
using Wait = ZaltaTia.Wait;

namespace ZaltaTia.Seasons
{
	public abstract class GladeGameplayArea : BaseMonoBehaviour, IEventListener<GameplayAreaEvent>
	{
		[Tooltip("the guardian that will appear at the end of the game")]
		public FoxGuardian foxGuardian;
		[Tooltip("the seed will grow that nest to receive the fox")]
		public FoxGuardianNest foxGuardianNest;
		[Tooltip("the seed will grow that nest to receive the fox")]
		public FoxGuardianNestFlowerPropagate foxGuardianNestFlower;
		[Tooltip("the start point of the player when in the intro")]
		public Transform introStartPoint;

		public FeedbackController soundscapeToTriggerWhenEnteringGladeFromPortal;
		public Transform foxGuardianNestFlowerAlongPathGroup;

		/// <summary>
		/// Current sequence, where None means idle; only goToSequence writes it.
		/// </summary>
		private Sequence sequence;
		
		private enum Sequence
		{
			None,
			RunIntro,
			LoadSpirit,
			SeedRevealFoxGuardianNest,
			RevealFoxGuardian
		}
		
		[SerializeField]
		[Interface(typeof(ICutscene))]
		private MonoBehaviour m_seedRevealNestCutscene;
		public ICutscene seedRevealNestCutscene
		{
			get { return (ICutscene)m_seedRevealNestCutscene; }
		}
		
		[SerializeField]
		[Interface(typeof(ICutscene))]
		private MonoBehaviour m_revealGuardianFoxCutscene;
		public ICutscene revealGuardianFoxCutscene
		{
			get { return (ICutscene)m_revealGuardianFoxCutscene; }
		}
		
		/// <summary>
		/// A request for the sequence already set is ignored, so repeated calls do not start a
		/// second coroutine. Switching to None only records the state and starts nothing; it does
		/// not stop a coroutine that is already running.
		/// </summary>
		private void goToSequence(Sequence _sequence)
		{
			if (_sequence == this.sequence)
				return;
			this.sequence = _sequence;

			switch (this.sequence)
			{
			case Sequence.None:
				return;
			case Sequence.RunIntro:
				StartCoroutine(runIntroCoroutine());
				break;
			case Sequence.SeedRevealFoxGuardianNest:
				StartCoroutine(seedRevealFoxGuardianNestCoroutine());
				break;
			case Sequence.RevealFoxGuardian:
				StartCoroutine(revealFoxGuardianCoroutine());
				break;
			case Sequence.LoadSpirit:
				StartCoroutine(loadSpiritCoroutine());
				break;
			}
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			Manager.gameplay.glade = this;
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			Manager.gameplay.glade = null;
		}

        protected override void Start()
        {
            base.Start();

            // The intro is skipped if four or more dream collectables are done, if the second
            // ritual is done, or if both spirit intros are done. Otherwise the spawn point and
            // checkpoint are cleared and the intro starts.
            if (GameSave.current.countCompleted(Quest.BranchCollectableDream) >= 4)
                return;
            if (GameSave.current.isCompleted(Quest.Part2Ritual, BranchId.Any))
                return;
            if (GameSave.current.isCompleted(Quest.SpiritIntro, BranchId.Any) &&
                GameSave.current.isCompleted(Quest.SpiritRealWorldIntro, BranchId.Any))
                return;
	        
            Manager.main.clearSpawnPointAndCheckpoint();
            doIntroRunSequence();
        }

		void IEventListener<GameplayAreaEvent>.onEvent(GameplayAreaEvent _event)
		{
			switch (_event.eventType)
			{
			case GameplayAreaEvent.EventType.IntroGoToSpiritFromGlade:
				// Honoured only while the intro runs, so this event cannot start the spirit load
				// from idle or from another sequence.
				if (this.sequence != Sequence.RunIntro)
					return;
				goToSequence(Sequence.LoadSpirit);
				break;
			
			}
		}
		
		public void doIntroRunSequence()
		{
			goToSequence(Sequence.RunIntro);
		}
		
		public void doSeedRevealFoxGuardianNestSequence()
		{
			goToSequence(Sequence.SeedRevealFoxGuardianNest);
		}

		public bool isInSequence
		{
			get { return this.sequence != Sequence.None; }
		}
		
		public void doRevealFoxGuardianSequence()
		{
			goToSequence(Sequence.RevealFoxGuardian);
		}
		
		private IEnumerator runIntroCoroutine()
		{
			// Hides the guardian, nest and flower; onDreamNestPortalOpens shows them again.
			this.foxGuardian.hide();
			this.foxGuardianNest.hide();
			this.foxGuardianNestFlower.hide();
            Manager.main.player.onBeginGladeIntro(introStartPoint);
			// Unlocks the fade before driving it, then waits half a second before fading back in.
			Manager.ui.fade.locked = false;
			Manager.ui.fade.fadeOut(-1f, true);
			yield return Wait.forSeconds(0.5f);
			Manager.ui.fade.fadeIn(1f, true);
		}
		
		private IEnumerator revealFoxGuardianCoroutine()
		{
			this.revealGuardianFoxCutscene.play();
			while (this.revealGuardianFoxCutscene.isPlaying)
			{
				yield return Wait.forNextFrame;
			}
			goToSequence(Sequence.None);
		}
		
		private IEnumerator seedRevealFoxGuardianNestCoroutine()
		{
			this.seedRevealNestCutscene.play();
			while (this.seedRevealNestCutscene.isPlaying)
			{
				yield return Wait.forNextFrame;
			}
			goToSequence(Sequence.None);
		}
		
		private IEnumerator loadSpiritCoroutine()
		{
			Manager.ui.fade.fadeOut(1f, true);
			yield return Wait.forSeconds(1.1f);
			Manager.ui.loadingScreen.show(true, true);
			
			var player = Manager.main.player;
			// Releases player AI control, if held, before the region changes.
			if (player.ai.isInControl)
				player.ai.endControl();
			
			QuestManager.setCompleted(Quest.CutsceneIntro);
			
			// Waits for the streaming transition to region E0 to finish before hiding the loading
			// screen.
			yield return Manager.streaming.transitionToRegion(null, RegionId.E0);
			
			Manager.ui.loadingScreen.hide();
			yield return Wait.forSeconds(1f);
			Manager.ui.fade.fadeIn(1f, true);
			
			// Region E3 is unloaded only five seconds after the fade-in starts.
			yield return Wait.forSeconds(5f);
            Manager.streaming.ensureUnloaded(RegionId.E3);
			
			goToSequence(Sequence.None);
		}

		internal void onDreamNestPortalOpens()
		{
			foxGuardian.show();
			foxGuardianNest.show();
			foxGuardianNestFlower.show();
			
			// Both of these references are checked before use, so either may be left unassigned.
			if (foxGuardianNestFlowerAlongPathGroup)
				foxGuardianNestFlowerAlongPathGroup.gameObject.SetActive(true);

			if (soundscapeToTriggerWhenEnteringGladeFromPortal)
				Manager.audio.triggerSoundscapeWithController(soundscapeToTriggerWhenEnteringGladeFromPortal);
		}
	}
}
