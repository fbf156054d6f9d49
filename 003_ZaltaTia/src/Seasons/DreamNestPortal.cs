/*
 * A dream nest portal is either the single entrance or the single exit, and each is kept in a
 * static slot while enabled so the entrance can reach the exit. goToState drives every visible
 * change: it fires animator triggers, toggles the trigger object and, for the exit, notifies the
 * glade when it opens. On Start the entrance opens instantly when four branch dreams and part 2
 * are complete, and otherwise closes; the exit starts closed. Touching the open entrance runs a
 * coroutine that fades out, completes quests, loads the glade, teleports the player to the exit,
 * then opens and closes it.
 */
using UnityEngine;
using ZaltaTia;
namespace ZaltaTia.Seasons
{
 
    public abstract class DreamNestPortal : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		/// <summary>
		/// Enabling a second portal of the same type overwrites its slot, and disabling either
		/// instance clears the slot to null, whichever instance registered last.
		/// </summary>
		static DreamNestPortal entrance, exit;

        public enum State
        {
            Invalid = 0,
            Open,
            Close,
            Grab
        }

        public enum Type
        {
            Entrance,
            Exit
        }

        [System.Serializable]
        public class AnimParams
        {
            public static readonly int openTrigger = Animator.StringToHash("open");
            public static readonly int openInstantTrigger = Animator.StringToHash("open instant");
            public static readonly int closeTrigger = Animator.StringToHash("close");
            public static readonly int closeInstantTrigger = Animator.StringToHash("close instant");
            public static readonly int grabTrigger = Animator.StringToHash("grab");

            public Animator animator;

            public void setTrigger(int _hash)
            {
                animator.SetTrigger(_hash);
            }
        }

		public Type type;
		public Trigger trigger;
		public AnimParams animParams;

        /// <summary>
        /// Starts as Invalid, which initState reads as not yet initialised; goToState ignores a
        /// request for the current state, so triggers are never re-fired.
        /// </summary>
        State state;

        void goToState(State _state, bool _instant = false)
        {
            if (_state == state)
                return;

            state = _state;

            switch (state)
            {
                case State.Open:
                    animParams.setTrigger(_instant ? AnimParams.openInstantTrigger : AnimParams.openTrigger);
                    // Only the Open state enables the trigger object, so the player can be caught
                    // only while the portal is open.
                    trigger.gameObject.SetActive(true);
                    onOpen();
                    break;
                case State.Grab:
                    animParams.setTrigger(AnimParams.grabTrigger);
                    trigger.gameObject.SetActive(false);
                    break;
                case State.Close:
                    animParams.setTrigger(_instant ? AnimParams.closeInstantTrigger : AnimParams.closeTrigger);
                    trigger.gameObject.SetActive(false);
                    break;
            }
        }

        void onOpen()
        {
            switch (type)
            {
                case Type.Exit:
                    // When the glade is not loaded, the error is logged and the glade is not
                    // notified, but the state has already changed to Open.
                    if (!Manager.gameplay.glade)
                    {
                        Debug.LogError("galde not loaded");
                        return;
                    }

                    Manager.gameplay.glade.onDreamNestPortalOpens();
                    break;
            }
        }

		override protected void OnEnable()
		{
			dummy_OnEnable();

			register();
		}

		override protected void OnDisable()
		{
			dummy_OnDisable();

			unregister();
		}

		void register()
		{
			switch (type)
			{
				case Type.Entrance:
					entrance = this;
					break;

				case Type.Exit:
					exit = this;
					break;
			}
		}

		void unregister()
		{
			switch (type)
			{
				case Type.Entrance:
					entrance = null;
					break;

				case Type.Exit:
					exit = null;
					break;
			}
		}

        override protected void Start()
        {
            dummy_Start();

            initState();
        }

        void initState()
        {
            // Both Start and handleDeadPlayerRootActivation call this; whichever runs first sets
            // the state and the other returns here.
            if (state != State.Invalid)
                return;

            switch (type)
            {
                case Type.Entrance:
                    if (GameSave.current.countCompleted(Quest.BranchCollectableDream) >= 4 && GameSave.current.part2Complete)
                    {
                        goToState(State.Open, true);
                    }
                    else
                    {
                        goToState(State.Close, true);
                    }

                    // Only the entrance does this, matching onEvent, which ignores events unless
                    // the type is Entrance.
                    trigger.sendMessageRoot = gameObject;
                    break;

                case Type.Exit:
                    goToState(State.Close, true);
                    break;
            }
        }

		public void CS_deadPlayerGrabed()
		{
        }

        public void CS_activePortal()
        {
            // Outside play mode the call returns with no state or animator change.
            if (!Application.isPlaying)
                return;

            goToState(State.Open);
        }

        void IEventListener<TriggerData>.onEvent(TriggerData _event)
        {
            // Grab also disables the trigger, so a second activation during the coroutine cannot
            // start another one.
            if(_event.state != TriggerData.State.activated)
                return;

            if(type != Type.Entrance)
                return;

            if(state != State.Open)
                return;

            StartCoroutine(grabCoroutine());

        }

        System.Collections.IEnumerator grabCoroutine()
        {
            var player = Manager.main.player;
            player.setInactive();

            goToState(State.Grab);

            yield return Wait.forSeconds(.5f);

            yield return Manager.ui.fade.fadeOut(1, true);

            yield return Wait.forNextFrame;

            Manager.seasons.setLaunchSeason(Season.Summer);

            // With fewer than four completed, all four branches A to D are forced complete, so the
            // entrance's open condition of at least four holds afterwards.
            if (GameSave.current.countCompleted(Quest.BranchCollectableDream) < 4)
            {
                QuestManager.setCompleted(Quest.BranchCollectableDream, BranchId.A, -1, true);
                QuestManager.setCompleted(Quest.BranchCollectableDream, BranchId.B, -1, true);
                QuestManager.setCompleted(Quest.BranchCollectableDream, BranchId.C, -1, true);
                QuestManager.setCompleted(Quest.BranchCollectableDream, BranchId.D, -1, true);
            }

            QuestManager.setCompleted(Quest.SpiritIntro, _complete:true);
            QuestManager.setCompleted(Quest.SpiritRealWorldIntro, _complete:true);
			QuestManager.setCompleted(Quest.Part2Ritual, _complete:true);

            var gladePage = Manager.gameplay.global.getGameplayPageDependency(GameplayPageDependencyId.Glade);
            gladePage.ensureLoaded();

            // The glade page is polled once per frame; the static exit must be registered by the
            // time the teleport reads it.
            while (!gladePage.allLoaded())
            {
                yield return Wait.forNextFrame;
            }

			yield return Wait.forNextFrame;

			player.teleportTo(exit.transform, true);

            exit.goToState(State.Open, true);

            // fadeIn is not yielded, so the fade runs during the one-second wait while the exit is
            // open.
            Manager.ui.fade.fadeIn(1, true);

            yield return Wait.forSeconds(1f);

            exit.goToState(State.Close);

            yield return Wait.forSeconds(2f);

            Manager.world.unloadAllBranchesExcept(RegionId.E3);
        }

        internal void handleDeadPlayerRootActivation(GameObject _deadPlayerRootgameObject)
        {
            initState();

            // Example: if the portal is closed and Part1Ritual on branch E is complete but
            // Part2Ritual is not, the root is shown; any state other than Close hides it.
            if(state != State.Close)
            {
                _deadPlayerRootgameObject.SetActive(false);
                return;
            }

            var part1Complete = GameSave.current.isCompleted(Quest.Part1Ritual, BranchId.E);
            var part2Complete = GameSave.current.isCompleted(Quest.Part2Ritual, BranchId.E);

            _deadPlayerRootgameObject.SetActive(part1Complete && !part2Complete);
        }
    }
}
