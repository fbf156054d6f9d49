/*
 * Puddle whose material follows the season: frozen in winter, liquid in summer and autumn, and mud
 * in spring. Once unlocked to CanGrab, an activator that enters its trigger and accepts a
 * PuddleGrabRequest is attached to a new WaterPuddleGrab, and leaving detaches it. The grab state
 * is archived and copied to the puddle on the same linkChannel in the dependency region. If that
 * puddle is not loaded, WaterPuddleManager keeps the unlock, and any pending crawler transfer, for
 * it to read in Start. Jellyfish activation runs a faded cutscene coroutine that can spawn a
 * tutorial crawler.
 */
using UnityEngine;
using System.Collections;
using Swing.Geometry;
using Tellelia.Geometry;
using System.Collections.Generic;

namespace ZaltaTia.Seasons {
    using Ribbon = Swing.Geometry.Ribbon;

    /// <summary>
    /// place an empty gameobject as a child: it is used to location the graphical element of the puddle
    /// </summary>
    public abstract class WaterPuddle : BaseMonoBehaviour, IEventListener<TriggerData>, ISeasonTransitionStartListener, IArchiveClient, IJellyfishActivableGpe {
        /// <summary>
        /// Invalid is the starting value, so the first goToState call from Start always applies a
        /// material.
        /// </summary>
        enum State { Invalid, Liquid, Frozen, Mud}
        public enum GrabState { Invalid, CannotGrab, CanGrab}

        class Archive : PersistentArchive<bool> {

        }
        /// <summary>
        /// Stores only whether grabbing is unlocked, and is rewritten on every grab state change.
        /// </summary>
        readonly Archive archive = new Archive();
        BaseArchive IArchiveClient.archive => archive;
        void writeArchive(bool _canGrab) {
            archive.persistent = _canGrab;
        }


        public QuestProgressEvaluator skipToHasBeenActivatedAsTeleport;

        [Asset, Tooltip("used to transfert a crawler from a side to another of the puddle in P2")]
        public CrawlerController crawlerPrefab;
        public Transform crawlerSpawnPoint;
        CrawlerController crawlerInstance;

        public GameMaterialContainer gameMaterialContainer;
        [Asset] public GameMaterial frozenGameMaterial;
        [Asset] public GameMaterial liquidGameMaterial;
        [Asset] public GameMaterial mudGameMaterial;
        [Asset] public WaterPuddleGrab puddleGrabPrefab;
        readonly List<WaterPuddleGrab> puddleGrabInstances = new List<WaterPuddleGrab>();
        [Tooltip("an index to link an underground puddle to a surface puddle")]public int linkChannel;

        public GameplayPageDependencyId dependencyId;
        /// <summary>
        /// Region searched for the linked puddle: B3 when the dependency is the underground swamp,
        /// B2 otherwise.
        /// </summary>
        public RegionId dependencyRegionId {
            get {
                if (dependencyId == GameplayPageDependencyId.SwampUnderGround) return RegionId.B3;
                return RegionId.B2;
            }
        }

        public FeedbackPlayer feedbackPlayer;

        public PuddleFeedbackBank bank;
        public Trigger grabTrigger;
        public CarpetWaterSurface surface;

        State state;
        public Ribbon ribbon;
        public BoxCameraSubject subject;

        int lastTeleportFrame;

        GrabState grabState = GrabState.Invalid;
        /// <summary>
        /// The equality guard ends the mutual calls between two linked puddles, since the second
        /// puddle's call back into this one finds the state unchanged.
        /// </summary>
        void goToGrabState(GrabState _grabState, bool _instant = false) {
            if (_grabState == grabState) return;
            grabState = _grabState;
            writeArchive(grabState == GrabState.CanGrab);
            switch (_grabState) {
                case GrabState.CanGrab: feedbackPlayer.play(bank.grabHint); break;
                case GrabState.CannotGrab: feedbackPlayer.stop(bank.grabHint); break;
            }
            // Only CanGrab is deferred; a CannotGrab is not passed on to a puddle that is not
            // loaded.
            var surfacePuddle = WaterPuddleManager.findLinkedWaterPuddle(linkChannel, dependencyRegionId);
            if (surfacePuddle) surfacePuddle.goToGrabState(_grabState, true);
            else {
                //delayed state
                if (_grabState == GrabState.CanGrab) WaterPuddleManager.setCanGrabStateDeffered(linkChannel);
            }
        }

        void checkCrawlerInstance() {
            if (crawlerInstance) return;
            // Created at most once and reused by later transfers; it spawns idle under the
            // puddle's parent, half a unit above crawlerSpawnPoint.
            crawlerInstance = instantiate(crawlerPrefab, _ => {
                _.startState = CrawlerController.StartState.Idle;
                _.transform.parent = transform.parent;
                _.transform.position2d(crawlerSpawnPoint.position2d() + Vector2.up * 0.5f);
            });
        }

        protected override void OnEnable() {
            base.OnEnable();
            // While enabled, this puddle can be found by linked puddles and receives season
            // transition starts.
            WaterPuddleManager.register(this);
            Manager.seasons.register(this);
        }

        protected override void OnDisable() {
            base.OnDisable();
            WaterPuddleManager.unregister(this);
            Manager.seasons.unregister(this);
        }

        protected override void Start() {
            base.Start();
            // Sets the material from the current season before any transition event arrives.
            chooseStateDependingSeason(Manager.seasons.season);
            //for tease tp
            if(skipToHasBeenActivatedAsTeleport.matchesCurrentSaveStrict) goToGrabState(GrabState.CanGrab, true);
            else if (archive.hasPersistent && archive.persistent) goToGrabState(GrabState.CanGrab, true);
            // A linked puddle that is already unlocked, or a deferred unlock on this channel, also
            // unlocks this one; repeated CanGrab calls return early on the guard.
            var linkedPuddle = WaterPuddleManager.findLinkedWaterPuddle(linkChannel, dependencyRegionId);
            if (linkedPuddle && linkedPuddle.grabState == GrabState.CanGrab) goToGrabState(GrabState.CanGrab, true);
            else if (WaterPuddleManager.canGrabStateDeffered(linkChannel)) goToGrabState(GrabState.CanGrab, true);
            //delayed transfert for bug 216901
            if (WaterPuddleManager.needTransfertCrawler(this, out var _inflated)) transfertCrawler(true, _inflated);
            // The trigger is routed to this object and enabled only after the grab state has been
            // restored.
            grabTrigger.sendMessageRoot = gameObject;
            grabTrigger.enabled = true;
        }

        void ISeasonTransitionStartListener.onSeasonTransitionStart(Season _from, Season _to) {
            // The material switches to the target season as soon as a transition starts.
            chooseStateDependingSeason(_to);
        }

        void chooseStateDependingSeason(Season _season) {
            switch (_season) {
                case Season.Winter: goToState(State.Frozen); break;
                case Season.Summer: case Season.Autumn: goToState(State.Liquid); break;
                case Season.Spring: goToState(State.Mud); break;
            }
        }

        void goToState(State _state) {
            if (_state == state) return;
            state = _state;
            switch (state) {
                case State.Frozen: gameMaterialContainer.setGameMaterial(frozenGameMaterial); break;
                case State.Liquid: gameMaterialContainer.setGameMaterial(liquidGameMaterial); break;
                case State.Mud: gameMaterialContainer.setGameMaterial(mudGameMaterial);
                grabTrigger.sendMessageRoot = gameObject;
                    break;
            }
            if (surface) {
                surface.changeWaterToIceCursor(_state == State.Frozen ? 1 : 0, 1);
            }
        }

        public void prepareForTeleport() {
            lastTeleportFrame = Time.frameCount;
        }

        void IEventListener<TriggerData>.onEvent(TriggerData _event) {
            // Trigger events do nothing until the puddle is unlocked.
            if (grabState != GrabState.CanGrab) return;
            feedbackPlayer.play(bank.grabHint);
            switch (_event.state) {
                case TriggerData.State.Enter:
                    //ask confirm
                    var request = new PuddleGrabRequest();
                    // The activator may set acceptRequest; if nothing sets it, the default false
                    // refuses the grab.
                    request.sender = this;
                    _event.activator.sendEvent(request);
                    if (!request.acceptRequest) return;
                    
                    var puddleGrab = instantiate(puddleGrabPrefab, transform.parent);
                    //for the tease tp to be safe
                    var isTeleportFrame = (Time.frameCount - lastTeleportFrame) > 10;
                    puddleGrab.attach(this, _event.activator, isTeleportFrame);
                    puddleGrabInstances.Add(puddleGrab);
                    break;
                case TriggerData.State.Exit:
                    // Detaches only the grab attached to the leaving activator; an exit with no
                    // match does nothing.
                    var match = puddleGrabInstances.Find(_grab => _grab.isAttachedTo(_event.activator));
                    if (match) {
                        match.detach();
                        puddleGrabInstances.Remove(match);
                    }
                    break;
            }
        }

        public void transfertCrawler(bool _instant = false, bool _inflated = false) {
            // Marks the teleport frame, so grabs made in the next 10 frames get a false flag,
            // before creating or reusing the crawler and setting its inflation.
            prepareForTeleport();
            checkCrawlerInstance();
            crawlerInstance.inflate(_inflated);
        }

        bool IJellyfishActivableGpe.requireActivationCutscene() => true;

        void IJellyfishActivableGpe.doActivationCutscene() {
            StartCoroutine(grabActivationSequence());
        }

        void IJellyfishActivableGpe.onJellyFishActivate() {
            goToGrabState(GrabState.CanGrab);
        }
        /// <summary>
        /// The player waits while the screen fades out and the camera moves to subject. The
        /// tutorial crawler may spawn, then the screen fades in and the sequence waits for CanGrab.
        /// The tutorial crawler is then walked over and waited for, before a final fade hands
        /// control back.
        /// </summary>
        IEnumerator grabActivationSequence() {
            // Reset so a grab from an earlier run does not end this run's wait.
            crawlerGrabDone = false;
            var player = Manager.main.player;
            player.ai.beginControl(PlayerAI.Mode.Wait);
            //fade in blackf effect
            yield return Manager.ui.fade.fadeOut(1);
            Manager.camera.register(subject, true);
            crawlerTutoGrab = null;
            // The static flag limits the tutorial crawler to one spawn across all puddles, and
            // only when a spawn point and prefab are set.
            if (!crawlerGrabTutorialDone && teaseTeleportCrawlerSpawnPoint && crawlerPrefab) {
                crawlerTutoGrab = instantiate(crawlerPrefab, _instance => {
                    _instance.transform.parent = transform.parent;
                    _instance.transform.position2d(teaseTeleportCrawlerSpawnPoint.position);
                    _instance.startState = CrawlerController.StartState.Idle;
                    _instance.gameplayFlags = CrawlerController.GameplayMask.TutorialGrab;
                });
            }
            crawlerGrabTutorialDone = true;
            yield return Wait.forSeconds(0.5f);
            //fade out blackf effect
            yield return Manager.ui.fade.fadeIn(1);
            while (grabState != GrabState.CanGrab) yield return Wait.forNextFrame;
            if (crawlerTutoGrab != null) {
                //walk crawler to player position
                yield return Wait.forSeconds(3.5f);
                crawlerTutoGrab.walkNearPoint(subject.transform);
                // Uses real time, so the 20 second timeout ignores the time scale.
                var start = Time.realtimeSinceStartup;
                while (!crawlerGrabDone) {
                    var current = Time.realtimeSinceStartup;
                    var timeElapsed = current-start;
                    //get grabbed manually after 20s in the puddle 
                    if (timeElapsed>20) {
                        crawlerGrabDone = true;
                    }
                    yield return Wait.forNextFrame;
                }
            }

            //when crab grab end fade to black
            yield return Wait.forSeconds(3f);
            yield return Manager.ui.fade.fadeOut(1);
            Manager.camera.unregister(subject);
            yield return Wait.forSeconds(0.5f);
            // Not awaited, so control returns to the player while the fade-in plays.
            Manager.ui.fade.fadeIn(1);
            player.ai.giveControlBack();
        }

        #region TutoCrawlerGrab For Bug 129136

        public Transform teaseTeleportCrawlerSpawnPoint;
        static bool crawlerGrabTutorialDone = false;
        bool crawlerGrabDone = false;
        CrawlerController crawlerTutoGrab;


        /// <summary>
        /// Ends the wait in grabActivationSequence only for the crawler this puddle spawned; any
        /// other crawler is ignored.
        /// </summary>
        internal void onTutorialGrab(CrawlerController _crawlerController) {
            if (_crawlerController == crawlerTutoGrab) crawlerGrabDone = true;
        }
        #endregion
    }
}
