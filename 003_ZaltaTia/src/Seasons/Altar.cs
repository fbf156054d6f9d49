/*
 * Runs an altar's quest state machine in three steps: slots are filled by runes, the altar then
 * waits for a twist release, and finally it is activated. Rune activations come in from AltarSlot
 * through onRuneActivation, which turns on the slot, rebuilds a bitmask of active slots and, once
 * every slot is on, moves to the pending-player state. Twist release steps from ITwistReleasable
 * count validation yaps; the third one completes the quest and starts the activation sequence of
 * cutscenes and level loads. State and slot mask are copied into a persistent archive on every
 * change, and Start rebuilds them from the save, the archive or the slot defaults.
 */
using UnityEngine;
using Boomlagoon.Json;

namespace ZaltaTia.Seasons
{

    using System.Collections;

    ///<summary>Typically, the Altar is activated by Runes (spirit-equipped objects).
    /// It can be split between several Slot components : all slots must be activated before the player can trigger the altar itself.
    /// When the last slot is activated, the player can release twist on the altar to complete the quest.
    /// The twist release sequence also triggers the quest validation and completion FXs (validation yaps) which plays 3x for a threshold of 3 releases.
    ///</summary>
    abstract public class Altar : BaseMonoBehaviour, IEventListener<DebugCheatEvent>, IArchiveClient, ITwistReleasable
    {
        [Tooltip("The quest that is validated when the altar is activated by the player in game")]
        public QuestId questId;

        //====
        // editor links
        //
        [SerializeField][Header("internal")]
        AltarSlot[] slots;
        [SerializeField] FeedbackPlayer feedbackPlayer;
        [SerializeField] AltarFeedbackBank bank;

        /// <summary>
        /// Camera subject the camera is pointed at during the rune activation sequence and while a
        /// twist is in progress; both uses skip a missing subject.
        /// </summary>
        [SerializeField] BoxCameraSubject subject;

        /// <summary>
        /// When this is left empty, doPlayerActivationSequence only switches to Activated and plays
        /// none of its cutscenes, loading or fades.
        /// </summary>
        [Interface(typeof(ICutscene))]
        public MonoBehaviour m_beamCutscene;
        //
        // editor
        //====

        //==================
        // savegames stuff
        public enum State
        {
            Invalid,
            PendingSlotActivation, //activation by players : some active slots are missing
            PendingPlayerActivation, //activated by players and waiting for twist release
            Activated, //twist release has activated the altar
        }
        /// <summary>
        /// Saved form of the altar: its state and the active slot bitmask, stored as a JSON object
        /// tagged with "__type".
        /// </summary>
        internal struct PersistentData
        {
            public State state;
            public int slotActiveMask;

            public JsonObject toJson()
            {
                return new JsonObject
                {
                    { "__type",      (JsonValue)"Altar_PersistentData" },
                    { "state",       (JsonValue)state },
                    { "slotActiveMask", (JsonValue)slotActiveMask },
                };
            }
            /// <summary>
            /// A missing key leaves its field unchanged, so a fresh struct falls back to
            /// State.Invalid and a mask of 0.
            /// </summary>
            public void fromJson(JsonObject _json)
            {
                JsonValue json;
                if (_json.TryGetValue("state", out json))
                    state = (State)(int)json;
                if (_json.TryGetValue("slotActiveMask", out json))
                    slotActiveMask = (int)json;
            }

            public static implicit operator JsonValue(PersistentData value) { return new JsonValue(value.toJson()); }
            public static implicit operator PersistentData(JsonValue value) { var pd = new PersistentData(); pd.fromJson(value.Object); return pd; }
        }
        class Archive : PersistentArchive<PersistentData> { }
        readonly Archive archive = new Archive();
        BaseArchive IArchiveClient.archive { get { return archive; } }
        /// <summary>
        /// An override of 0 or less means "use the live mask", so an empty mask can never be forced
        /// through the override.
        /// </summary>
        void writeArchive(int _slotActiveMaskOverride=0)
        {
            archive.persistent.state = state;
            archive.persistent.slotActiveMask = (_slotActiveMaskOverride>0) ? _slotActiveMaskOverride : slotActiveMask;
        }
        // savegames stuff
        //==================

        State state;
        /// <summary>
        /// Bit i is set when slots[i] is active; with three slots all on the mask is 0b111 = 7.
        /// </summary>
        int slotActiveMask;
        /// <summary>
        /// Number of twist release steps taken in the pending-player state, capped at 3 by
        /// releaseStep.
        /// </summary>
        int validationYapCount;
        //====
        ICutscene beamCutscene { get { return (ICutscene)m_beamCutscene; } }
        /// <summary>
        /// True from the moment all slots are filled, not only after the twist release.
        /// </summary>
        public bool isActivated { get { return state == State.Activated || state == State.PendingPlayerActivation; } }

        /// <summary>
        /// Forces every slot off without animation, then rebuilds the mask before switching state
        /// so the archive gets the matching mask.
        /// </summary>
        public void CS_ensurePendingSlotActivation()
        {
            foreach (var s in slots)
                s.activate(false, true);
            updateSlotActiveMask();
            goToState(State.PendingSlotActivation);
        }
        public void CS_ensurePendingPlayerActivation()
        {
            foreach (var s in slots)
                s.activate(true, true);
            updateSlotActiveMask();
            goToState(State.PendingPlayerActivation);
        }

        /// <summary>
        /// Switching to the current state does nothing, so enter and leave effects run once per
        /// real change; the field starts at Invalid, so the first call from initState goes through.
        /// </summary>
        void goToState(State _state)
        {
            if (state == _state) return;
            var oldState = state;
            state = _state;

            // Leaving the pending-player state stops its looping feedback.
            switch (oldState)
            {
                case State.PendingPlayerActivation: feedbackPlayer.stop(bank.pendingActivation); break;
            }
            switch (state)
            {
                // Entering this state restarts the yap count from 0, so three new release steps
                // are needed each time.
                case State.PendingPlayerActivation:
                    feedbackPlayer.play(bank.pendingActivation);
                    validationYapCount = 0;
                    enableTwistReleaseTrigger(true);
                    break;
                case State.Activated:
                    enableTwistReleaseTrigger(false);
                    break;
            }
            // Every real state change is mirrored into the archive.
            writeArchive();
        }

        protected void enableTwistReleaseTrigger(bool _enable)
        {
            if (twistReleaseTrigger)
            {
                twistReleaseTrigger.transform.positionZ(0);
                twistReleaseTrigger.enabled = _enable;
            }
        }

        [SerializeField]
        TwistReleaseSequenceTrigger twistReleaseTrigger;

        protected override void OnEnable()
        {
            base.dummy_OnEnable();
            AltarManager.register(this);
        }

        protected override void OnDisable()
        {
            base.dummy_OnDisable();
            AltarManager.unregister(this);
        }

        protected override void Start()
        {
            base.dummy_Start();
            initState();
        }

        /// <summary>
        /// The trigger starts disabled and only goToState turns it on. Each slot gets its
        /// back-reference here before any state is restored, since slot rune callbacks go through
        /// it.
        /// </summary>
        void initState()
        {
            enableTwistReleaseTrigger(false);

            for (int i = 0; i < slots.Length; ++i)
                slots[i].altar = this;

            // A completed quest wins over any archive: all slots are shown plugged and the altar
            // goes straight to Activated.
            if (GameSave.current.isCompleted(questId.quest, questId.branch))
            {
                for (int i = 0; i < slots.Length; ++i)
                    slots[i].activate(true, true);
                goToState(State.Activated);
            }
            else if (archive.hasPersistent)
            {
                // Restores slots from the saved bitmask; for example mask 5 (0b101) turns on
                // slots[0] and slots[2] and turns off slots[1].
                slotActiveMask = archive.persistent.slotActiveMask;
                for (int i = 0; i < slots.Length; ++i)
                    slots[i].activate((slotActiveMask & (1 << i)) > 0, true);

                var state = archive.persistent.state;
                // A save taken after the last slot was filled but before the rune sequence
                // finished still has PendingSlotActivation; it is moved on to the pending-player
                // state here.
                if (state == State.PendingSlotActivation && allSlotsActive)
                    goToState(State.PendingPlayerActivation);
                else
                    goToState(state);
            }
            else
            {
                // No save data: slots start from their editor default and the mask is rebuilt from
                // them.
                foreach (var slot in slots)
                    slot.activate(slot.activeByDefault, true);
                updateSlotActiveMask();
                goToState(State.PendingSlotActivation);
            }
        }

        /// <summary>
        /// Called before the rune's sequence runs, so the archive already includes the coming slot.
        /// Example: live mask 0b001 and a rune for slot Two (toMask 2) store 0b011 without touching
        /// the live mask.
        /// </summary>
        internal void onRuneWillActivateSlot(Rune _rune)
        {
            writeArchive(slotActiveMask | _rune.slotId.toMask());
        }

        /// <summary>
        /// Ignored unless the altar still waits for slots, and ignored for an already active slot;
        /// in both cases player control is given back unless a cutscene is driving the rune.
        /// </summary>
        internal void onRuneActivation(AltarSlot _slot, bool _cutsceneDriven, bool _skipActivationSequence=false)
        {
            if (state != State.PendingSlotActivation)
            {
                if (!_cutsceneDriven) Manager.main.player.ai.giveControlBack();
                return;
            }
            if (_slot.isActivated)
            {
                if (!_cutsceneDriven) Manager.main.player.ai.giveControlBack();
                return;
            }
            // Not instant, so the slot plays its plug animation.
            _slot.activate(true, false);
            updateSlotActiveMask();
            // Skipping the sequence also skips the all-slots check, so the altar stays in
            // PendingSlotActivation.
            if (_skipActivationSequence)
                return;

            StartCoroutine(_cutsceneDriven ? doRuneActivationSequenceCutsceneDriven() : doRuneActivationSequence());
        }

        void updateSlotActiveMask()
        {
            slotActiveMask = 0;
            for (int i = 0; i < slots.Length; ++i)
            {
                int bit = 1 << i;
                if (slots[i].isActivated)
                    slotActiveMask |= bit;
            }
            writeArchive();
        }

        bool allSlotsActive
        {
            get
            {
                for (int i = 0; i < slots.Length; ++i)
                {
                    if (!slots[i].isActivated)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Cutscene-driven variant: no camera or fade work, just the all-slots check one frame
        /// later.
        /// </summary>
        IEnumerator doRuneActivationSequenceCutsceneDriven()
        {
            yield return Wait.forNextFrame; //give some time to the rune motion to register
            if (allSlotsActive)
            {
                if (feedbackPlayer && bank)
                    feedbackPlayer.play(bank.allSlotActive);
                goToState(State.PendingPlayerActivation);
            }
        }

        /// <summary>
        /// Shows the altar to the player for 3 seconds, hides the camera snap back behind a 1
        /// second black fade out and in, returns control, then checks whether this was the last
        /// slot.
        /// </summary>
        IEnumerator doRuneActivationSequence()
        {
            //register the target object on the camera
            Manager.camera.register(subject, true, 1f);

            yield return Wait.forSeconds(3f);

            //make a quick fade so that the player can't see the camera jump
            Manager.ui.fade.fadeOut(1f, true, null, false, UIFadeEffect.Type.BlackFade);
            yield return Wait.forSeconds(1f); //fade time

            //teleport camera back to player
            Manager.camera.unregister(subject, 0);
            yield return Wait.forSeconds(0.1f);
            Manager.camera.instantCameraToTarget();

            //fade in
            yield return Wait.forSeconds(0.1f);
            Manager.ui.fade.fadeIn(1f, true, null, false, UIFadeEffect.Type.BlackFade);
            yield return Wait.forSeconds(1f);

            //can give back control to the player now that the sequence is ended
            Manager.main.player.ai.giveControlBack();

            // Only the rune that fills the last slot moves the altar on and plays the all-slots
            // feedback.
            if (allSlotsActive)
            {
                if (feedbackPlayer && bank)
                    feedbackPlayer.play(bank.allSlotActive);
                goToState(State.PendingPlayerActivation);
            }
        }

        IEnumerator doPlayerActivationSequence()
        {
            // The state is set first, which disables the twist trigger and saves Activated before
            // any cutscene runs.
            goToState(State.Activated);

            if (beamCutscene != null)
            {
                var player = Manager.main.player;
                // The player is held in wait mode for the whole sequence and released by
                // endControl near the end.
                player.ai.beginControl(PlayerAI.Mode.Wait);

                beamCutscene.play();
                while (beamCutscene.isPlaying)
                    yield return Wait.forNextFrame;

                yield return Wait.forSeconds(0.5f);
                // The loading screen flag is true only for branches B and D.
                Manager.ui.loadingScreen.show(questId.branch == BranchId.B || questId.branch == BranchId.D);

                //switch the screen via special dependency
                if (Manager.gameplay)
                {
                    // Waits every frame until the real-world hub pages are loaded; without a
                    // gameplay manager this is skipped.
                    var hubPages = Manager.gameplay.@global.getGameplayPageDependency(GameplayPageDependencyId.HubRealWorld);
                    hubPages.ensureLoaded();
                    while (!hubPages.allLoaded())
                        yield return Wait.forNextFrame;
                }

                Manager.ui.loadingScreen.hide();
                yield return Wait.forSeconds(0.5f);

                //activation cutscene
                if (Manager.gameplay && Manager.gameplay.hub)
                {
                    // The hub's activation cutscene is optional; when present, the hub page is
                    // unloaded once it ends.
                    var info = Manager.gameplay.hub.getAltarActivationInfo(questId.branch);
                    if (info != null && info.cutscene != null)
                    {
                        info.cutscene.play();

                        while (info.cutscene.isPlaying)
                            yield return Wait.forNextFrame;

                        yield return Wait.forSeconds(0.5f);

                        //unload previous level
                        var hubPage = Manager.gameplay.@global.getGameplayPageDependency(GameplayPageDependencyId.HubRealWorld);
                        hubPage.ensureUnloaded();
                        yield return Wait.forSeconds(0.5f);
                    }
                }

                //UI and player release control
                Manager.ui.fade.fadeIn(1f, true, null, false, UIFadeEffect.Type.BlackFade);
                player.ai.endControl();
                yield return Wait.forSeconds(2f);

                // After the fade in and a 2 second pause, a progress-dependent cutscene closes the
                // sequence.
                var altarDoneCutscene = CutsceneManager.getCutscene(CutsceneId.BearAltarDoneDependingProgress);
                altarDoneCutscene.play();
            }
        }

        /// <summary>
        /// Debug cheat that acts only while slots are pending: each event fills the first inactive
        /// slot in array order and stops there.
        /// </summary>
        void IEventListener<DebugCheatEvent>.onEvent(DebugCheatEvent _data)
        {
            switch (state)
            {
                default: break;
                case State.PendingSlotActivation:
                    // Holding the left trigger skips the activation sequence for every slot but
                    // the last, so only the final one plays it and moves the altar on.
                    bool includeLast = Manager.gamepad.LeftTrigger.IsPressed;
                    for (int i = 0; i < slots.Length; ++i)
                    {
                        var slot = slots[i];
                        if (!slot.isActivated)
                        {
                            onRuneActivation(slot,
                                false,
                                includeLast && i != slots.Length-1);
                            break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Linear search by slot id; returns null when no slot has that id.
        /// </summary>
        public AltarSlot getSlot(AltarSlot.Id _slotId)
        {
            foreach (var slot in slots)
                if (slot.id == _slotId)
                    return slot;
            return null;
        }

        /// <summary>
        /// Each step plays one yap reaction. The count goes 0, 1, 2, 3; the third step completes
        /// the quest and starts the activation sequence, and later steps do nothing.
        /// </summary>
        void releaseStep()
        {
            if (validationYapCount == 3)
                return;
            if (feedbackPlayer && bank)
                feedbackPlayer.play(bank.yapReact);
            ++validationYapCount;
            if (validationYapCount == 3)
            {
                QuestManager.setCompleted(questId, true);
                StartCoroutine(doPlayerActivationSequence());
            }
        }

        void ITwistReleasable.startTwist()
        {
            if (subject)
                Manager.camera.register(subject, true, 1);
        }

        void ITwistReleasable.endTwist()
        {
            if (subject)
                Manager.camera.unregister(subject, 1);
        }

        void ITwistReleasable.doReleaseStep()
        {
            releaseStep();
        }

        /// <summary>
        /// Tells the twist to end once the altar is activated or three steps have been taken.
        /// </summary>
        bool ITwistReleasable.shouldEndTwist { get { return state == State.Activated || validationYapCount >= 3; } }
        TwistReleasableMode ITwistReleasable.mode { get { return TwistReleasableMode.Activation; } }
    }
}
