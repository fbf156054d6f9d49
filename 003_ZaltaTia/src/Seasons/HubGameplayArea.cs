/*
 * Runs the hub's scripted sequences: the opening where the spirit first appears, the fox's return
 * from a nightmare, the four season rituals and the altar teases. While enabled the component
 * registers itself as Manager.gameplay.hub, and on Start it resets the intro objects and starts
 * the intro when the save asks for it. Each sequence is a coroutine that fades the screen, plays
 * ICutscene objects stored as MonoBehaviours, polls isPlaying every frame, then records progress
 * through QuestManager or GameSave. Lookup methods map a Season or BranchId to its inspector group
 * and return null for any other value. The intro coroutine waits on Intro.notSoCloseEventDone, and
 * only the event listener sets that flag.
 */
using System.Collections;
using InControl;
using UnityEngine;
using UnityEngine.Serialization;
using ZaltaTia;

namespace ZaltaTia.Seasons {
public abstract class HubGameplayArea : BaseMonoBehaviour, IEventListener<HubGameplayAreaEvent> {
    
    /// <summary>
    /// Every fade call is given this duration. After a fade-in the code waits exactly this long
    /// (fadeInWaitTime). After a fade-out it waits fadeOutWaitTime, which is 0.5 s longer, before
    /// it moves, hides or shows objects behind the fade.
    /// </summary>
    const float fadeTime = 1f;
    const float fadeInWaitTime = fadeTime;
    const float fadeOutWaitTime = 1.5f;
    
    #region Inspector    
    [System.Serializable]
    public struct Steles {
        public SteleStone winter;
        public SteleStone autumn;
        public SteleStone spring;
        public SteleStone summer;
        //------------------------------------------------------------------------    
        public SteleStone getSeasonStele(Season _season) {
            // Returns null for any Season value other than the four handled here.
            switch(_season) {
                case Season.Winter: return this.winter;
                case Season.Autumn: return this.autumn;
                case Season.Spring: return this.spring;
                case Season.Summer: return this.summer;
                default: return null;
            }
        }
    }
        public Steles steles = new Steles();//exclusively from spirit thoughts
        //------------------------------------------------------------------------    
    [System.Serializable]    
    public struct Positions {
        /// <summary>
        /// The two hack points are used as a pair around every cutscene that hides the fox: it is
        /// parked at the hide point while the cutscene plays, then put at the start point (or at a
        /// ritual's own start point) when it ends.
        /// </summary>
        [Tooltip("Where to put the fox when we come back from the cutscene")]
        public Transform hackStartPointAfterCutscene;
        [Tooltip("Where to put the fox during a cutscene")]
        public Transform hackHidePointDuringCutscene;
        /// <summary>
        /// The attribute lets scenes that saved this reference under the name
        /// startPointBackFromSpirit still load it into this field.
        /// </summary>
        [FormerlySerializedAs("startPointBackFromSpirit")]
        [Tooltip("Where to put the fox when we come back from nightmare hub")]
        public Transform startPointBackFromNightmare;
        [Tooltip("The fake player that is dead")]
        public GameObject deadPlayerRoot;
        [Tooltip("Where to put the spirit when we will take control of him to get to the player")]
        public Transform startPointSpiritMergeWithPlayer;
    }
        public Positions positions = new Positions();//specific to each area    
        //------------------------------------------------------------------------    
    public DreamNestPortal gladePortal;//to deactivate depending on player alive state
        //------------------------------------------------------------------------    
    [System.Serializable]    
    public class Intro {
        /// <summary>
        /// Intro is a serializable class, not a struct, so one instance keeps its state, such as
        /// notSoCloseEventDone, between runs of the sequence.
        /// </summary>
        [SerializeField][Tooltip("To have a yap that we can hear from middle og the hub")]
        public FeedbackPlayer foxYap;
        [SerializeField][Tooltip("The spirit controller by the player in this sequence")]
        public SpiritController spirit;
        [Tooltip("The root used to move the spirit in cutscene (can be itself)")]
        [SerializeField]
        public Transform spiritMoveRoot;
        [SerializeField][Tooltip("The dome containing the spirit")]
        public SpiritDome spiritDome;
        [Tooltip("To take control of the camera while in the dome")]
        [SerializeField]
        public BoxCameraSubject cameraSubject;
        [Tooltip("To know when the fox is in the middle of the steles?")]
        [SerializeField]
        public RitualStele ritualStele;
        [Tooltip("Where to put the fox when we encounter it at the begining of the game")]
        [SerializeField]
        public Transform startPointWildFox;
        [SerializeField][Tooltip("The invisible collisions that avoid the player and the spirit to go too far away")]
        public GameObject invisibleCollisionDelimiter;
        [System.Serializable]
        public struct Cutscenes {
            [Tooltip("The cinematic launched when the spirit appears in real world")]
                                                                    [SerializeField][Interface(typeof(ICutscene))]
            public MonoBehaviour m_spiritToRealWorld;
            public ICutscene spiritToRealWorld {
                get { return (ICutscene) m_spiritToRealWorld;}
            }
            [Tooltip("The cinematic launched when the spirit merge with fox")]
                                                                    [SerializeField][Interface(typeof(ICutscene))]
            public MonoBehaviour m_spiritMergeWithFox;
            public ICutscene spiritMergeWithFox {
                get { return (ICutscene) m_spiritMergeWithFox;}
            }
                                                                    [SerializeField][Interface(typeof(ICutscene))]
            public MonoBehaviour m_cutsceneDialog0;
            public ICutscene cutsceneDialog0 {
                get { return (ICutscene) m_cutsceneDialog0;}
            }
                                                                    [SerializeField][Interface(typeof(ICutscene))]
            public MonoBehaviour m_cutsceneDialog1;
            public ICutscene cutsceneDialog1 {
                get { return (ICutscene) m_cutsceneDialog1;}
            }
                                                                    [SerializeField][Interface(typeof(ICutscene))]
            public MonoBehaviour m_cutsceneDialogNotSoClose;
            public ICutscene cutsceneDialogNotSoClose {
                get { return (ICutscene) m_cutsceneDialogNotSoClose;}
            }
                                                                    [SerializeField][Interface(typeof(ICutscene))]
            public MonoBehaviour m_cutsceneDialog7;
            public ICutscene cutsceneDialog7 {
                get { return (ICutscene) m_cutsceneDialog7;}
            }
                                                                    [SerializeField][Interface(typeof(ICutscene))]
            public MonoBehaviour m_cutsceneDialog8;
            public ICutscene cutsceneDialog8 {
                get { return (ICutscene) m_cutsceneDialog8;}
            }
                                                                    [SerializeField][Interface(typeof(ICutscene))]
            public MonoBehaviour m_cutsceneDialog9;
            public ICutscene cutsceneDialog9 {
                get { return (ICutscene) m_cutsceneDialog9;}
            }
        }
            public Cutscenes cutscenes;
        //------------------------------------------------------------------------    
        [System.Serializable]
        public struct Times {
            public float fromSpiritToFox;
            public float fromFoxToSpirit;
            public float stayOnFox;
        }
            public Times times = new Times() {
                fromSpiritToFox = 4f,
                fromFoxToSpirit = 2f,
                stayOnFox = 2f
            };
            /// <summary> The real fox is too embarrassed to speak to the spirit at this point. We first read a quest : "Not So Close"
            /// then only the spirit can trigger a dialog illustrating how trained its body is (he's got some kind of EEG muscle tracker)</summary>
            public bool notSoCloseEventDone { get; set; }
            
            /// <summary>
            /// Plays the whole opening, in this order: spirit arrives in its dome, two dialogs with
            /// the camera held, the spirit baits the fox until the NotSoClose event, the player
            /// must reach the ritual stele, dialog 7, the spirit merges into the fox behind a fade,
            /// dialog 8, powers restored, then dialog 9. _area supplies the shared hide and start
            /// points. Steps run one after another, each blocking until its cutscene or condition
            /// is done.
            /// </summary>
            public IEnumerator playSequence(HubGameplayArea _area, bool _ensureLoadedAndFadeIn) {

                if (_ensureLoadedAndFadeIn) {
                    //1. show all then (fade + load + unload of previous)
                    Manager.ui.fade.fadeOut(-1f);
                    
                    //2'. the right level is loaded
                    //we cannot wait fading down as it stutters loading
                    yield return Manager.streaming.transitionToRegion( null, RegionId.E1);        
                }
                
                // The quest is marked as soon as the region is ready, before any cutscene plays.
                QuestManager.setCompleted(Quest.SpiritIntro);
                
                Positions positions = _area.positions;

                // The flag must be cleared here because the Intro instance persists. A true value
                // left from an earlier run would make the wait loop below end at once.
                notSoCloseEventDone = false;
                
                this.invisibleCollisionDelimiter.SetActive(true);
                this.spiritDome.gameObject.SetActive(true);
                this.spiritDome.show(_instant:true);
                this.spirit.gameObject.SetActive(true);
                this.spirit.ai.beginControl(SpiritAi.Mode.Waiting);
                
                // The player gives up SpiritReceptacle and begins domestication, from
                // startPointWildFox toward the stele. Its movement events are ignored until the
                // NotSoClose event has fired.
                var player = Manager.main.player;
                player.removePower(PlayerController.Power.SpiritReceptacle);//we hide him
                player.domesticateBegin(this.startPointWildFox, this.ritualStele.transform);
                player.domesticateIgnoreMoveEvent(true);
                
                // E0 is unloaded only after the intro objects and player are in place.
                Manager.streaming.ensureUnloaded( RegionId.E0);

                Manager.ui.loadingScreen.hide();
                // This is the pattern used for every blocking cutscene in this component: call
                // play, then yield one frame at a time until isPlaying turns false.
                this.cutscenes.spiritToRealWorld.play();
                while (this.cutscenes.spiritToRealWorld.isPlaying) {
                    yield return Wait.forNextFrame;
                }
                // The spirit's position when the arrival cutscene ends is kept for the push after
                // the NotSoClose event.
                spirit.ai.endControl();
                var spiritInitPos = this.spirit.transform.position2d();
                
                //-------------------------------take the camera control to make the discussion more beautiful
                var subject = this.cameraSubject;
                // The subject starts at the current cutscene camera position, so registering it
                // does not move the view. forceCameraToTarget then snaps the camera to it.
                subject.transform.position2d(Manager.camera.cutsceneCameraPosition);
                subject.gameObject.SetActive(true);
                Manager.camera.register(subject, true);
                
                Manager.camera.forceCameraToTarget();
                //-------------------------------
                
                var cutscene = this.cutscenes.cutsceneDialog0;
                cutscene.play();
                while (cutscene.isPlaying) {
                    yield return Wait.forNextFrame;
                }
                
                cutscene = this.cutscenes.cutsceneDialog1;
                cutscene.play();
                while (cutscene.isPlaying) {
                    yield return Wait.forNextFrame;
                }

                // The camera subject is released only after both dialogs 0 and 1 have finished.
                Manager.camera.unregister(subject,1f);
                subject.gameObject.SetActive(false);
                
                // Once the spirit is in bait state, the coroutine waits until onEvent receives
                // NotSoCloseDialogTriggered. If that event never comes, this loop never ends.
                this.spiritDome.hide(false);
                this.spirit.goToBaitFoxState();
                while ( ! notSoCloseEventDone) {
                    yield return Wait.forNextFrame;
                }

                // The spirit is pushed back toward its starting x. For example, if it started at x
                // = 5 and is now at x = 3, then 3 < 5 gives Vector2.right and a push of strength
                // 10 toward x = 5.
                var impulseDir = this.spirit.transform.positionX() < spiritInitPos.x? Vector2.right : Vector2.left;
                this.spirit.addImpulse(impulseDir, 10f);
                
                // From here the player's movement counts again.
                player.domesticateIgnoreMoveEvent(false);
                // The two waits run in sequence: the stele check starts only after the spirit has
                // yapped.
                while ( ! this.spirit.isYapping) {
                    yield return Wait.forNextFrame;
                }
                while (this.ritualStele.isPlayerOverlapping == false) {
                    yield return Wait.forNextFrame;
                }                
                // The spirit is held under waiting AI so it stays still during dialog 7 and the
                // fade.
                this.spirit.ai.beginControl(SpiritAi.Mode.Waiting);
            
                cutscene = this.cutscenes.cutsceneDialog7;
                cutscene.play();
                while (cutscene.isPlaying) {
                    yield return Wait.forNextFrame;
                }
                
                //spirit enters fox
                 
                Manager.ui.fade.fadeOut(fadeTime);
                // The spirit is hidden and domestication ends only after the fade-out wait, while
                // the screen is dark.
                yield return Wait.forSeconds( fadeOutWaitTime);
                this.spirit.hide();
                player.domesticateEnd();
                
                // The fox is parked at the hide point for the merge cutscene, then placed at the
                // after-cutscene point before the fade-in.
                player.hackHideDuringCutsceneBegin(positions.hackHidePointDuringCutscene);
                this.cutscenes.spiritMergeWithFox.play();
                while (this.cutscenes.spiritMergeWithFox.isPlaying) {
                    yield return Wait.forNextFrame;
                }
                player.hackHideDuringCutsceneEnd(positions.hackStartPointAfterCutscene);

                Manager.ui.fade.fadeIn(fadeTime);                
                yield return Wait.forSeconds( fadeInWaitTime);

                cutscene = this.cutscenes.cutsceneDialog8;
                cutscene.play();
                while (cutscene.isPlaying) {
                    yield return Wait.forNextFrame;
                }
                
                // The player's AI is released, and the SpiritReceptacle power removed at the start
                // of the sequence is given back.
                player.ai.endControl();
                player.addPower(PlayerController.Power.SpiritReceptacle);
                
                // With the delimiter off, the player can leave the intro area.
                this.invisibleCollisionDelimiter.SetActive(false);
                
                //wait for one input
                bool gamepadInput = false;
                // Dialog 9 is started on the first frame where neither moveLeft nor moveRight is
                // held. The loop then yields one more frame and exits.
                while ( ! gamepadInput) {
                    if (InControl.InputManager.inGameActions.moveLeft.IsPressed == false
                    && InControl.InputManager.inGameActions.moveRight.IsPressed == false) {                        
                        gamepadInput = true;
                        cutscene = this.cutscenes.cutsceneDialog9;
                        cutscene.play();//"fox bottom right displays touch keyboard"
                    }
                    
                    yield return Wait.forNextFrame;
                }
                
                // Marked after dialog 9 has been started. The coroutine does not wait for that
                // cutscene to finish.
                QuestManager.setCompleted(Quest.SpiritRealWorldIntro);
            }
            //------------------------------------------------------------------------    
            public void initState() {
                // Puts the intro objects in their hidden state: the spirit's camera subject is
                // off, the spirit is hidden and the dome is inactive. The move root is lowered by
                // the dome radius; for example, y = 4 with radius 1.5 becomes y = 2.5.
                this.spirit.subjectEnabled(false);
                this.spirit.hide();
                // spiritMoveRoot is optional. The Unity object check skips the offset when it is
                // unassigned.
                if (this.spiritMoveRoot) {
                    this.spiritMoveRoot.transform.position2d( this.spiritMoveRoot.transform.position2d() - new Vector2(0f, spiritDome.radius));                
                }
                this.spiritDome.gameObject.SetActive(false);
            }

    }
        public Intro intro;//intro happening at the begining of the game 
        //------------------------------------------------------------------------    
    [System.Serializable]
    public class SeasonRitual {
        /// <summary>
        /// There is one instance per season, chosen by getSeasonRitualInfo. The main cutscene is
        /// played with no null check, so it must be assigned. The pre, post, merge and
        /// back-in-player cutscenes are each skipped when left empty.
        /// </summary>
        [Tooltip("The cutscene that should play")]
                                                                [SerializeField][Interface(typeof(ICutscene))]
        MonoBehaviour m_cutscene;
        public ICutscene cutscene {
            get { return (ICutscene) m_cutscene;}
        }
        [Tooltip("Where to put the fox when we come back from the cutscene")]
        public Transform startPointAfterRitual;
                                                                [SerializeField][Interface(typeof(ICutscene))]
        MonoBehaviour m_cutscenePreRitual;
        public ICutscene cutscenePreRitual {
            get { return (ICutscene) m_cutscenePreRitual;}
        }
                                                                [SerializeField][Interface(typeof(ICutscene))]
        MonoBehaviour m_cutscenePostRitual;
        public ICutscene cutscenePostRitual {
            get { return (ICutscene) m_cutscenePostRitual;}
        }
                                                                [SerializeField][Interface(typeof(ICutscene))]
        MonoBehaviour m_cutsceneMergePostRitual;
        public ICutscene cutsceneMergePostRitual {
            get { return (ICutscene) m_cutsceneMergePostRitual;}
        }
                                                                [SerializeField][Interface(typeof(ICutscene))]
        MonoBehaviour m_cutsceneSpiritBackInPlayer;
        public ICutscene cutsceneSpiritBackInPlayer {
            get { return (ICutscene) m_cutsceneSpiritBackInPlayer;}
        }
    }
        public SeasonRitual seasonRitualWinter;
        public SeasonRitual seasonRitualAutumn;
        public SeasonRitual seasonRitualSpring;
        public SeasonRitual seasonRitualSummer;
        //------------------------------------------------------------------------    
    [System.Serializable]
    public struct NightmareReturn {
                                                                        [SerializeField][Interface(typeof(ICutscene))]
        internal MonoBehaviour[] returns;
        //------------------------------------------------------------------------    
        internal ICutscene getCutsceneDependingNightmare(int _nightmareDoneCount) {                        
            // The count is 1-based: count 1 reads returns[0] and count 3 reads returns[2]. A count
            // of 0 or one beyond the array gives null, and the caller then plays no return
            // cutscene.
            int index = _nightmareDoneCount - 1;
            
            // A null entry casts to null. An entry that does not implement ICutscene throws
            // InvalidCastException.
            if (0 <=  index && index < this.returns.Length) {
                return (ICutscene) this.returns[index];
            }            
            return null;
        }
    }
        public NightmareReturn nightmareReturn;
        //------------------------------------------------------------------------    
        [Tooltip("the windstone travel exit used when entering a windstone on which we arealdy made the associated nightmare")]
        public WindStoneTravel windstoneTravelExitLeft;
        /// <summary>
        /// getEntrance picks between these two exits by branch.
        /// </summary>
        public WindStoneTravel windstoneTravelExitRight;
        //------------------------------------------------------------------------    
        public HubBranchBlocker blockerBranchA;
        /// <summary>
        /// getBlocker maps branches A to D to these four blockers in order.
        /// </summary>
        public HubBranchBlocker blockerBranchB;
        public HubBranchBlocker blockerBranchC;
        public HubBranchBlocker blockerBranchD;
        //------------------------------------------------------------------------    
        public RealRitualGameplaySequence realRitualSequence;
        /// <summary>
        /// getAltarActivationInfo maps branch A to bear, B to crane, C to eel and D to cicada.
        /// </summary>
        public AltarActivation altarActivationBear;
        public AltarActivation altarActivationCrane;
        public AltarActivation altarActivationEel;
        public AltarActivation altarActivationCicada;
        //------------------------------------------------------------------------    
        [System.Serializable]
        public class AltarActivation {
            [Tooltip("The cutscene that should play in the hub when an altar just activated")]
                                                                [SerializeField][Interface(typeof(ICutscene))]
            MonoBehaviour m_cutscene;
            public ICutscene cutscene {
                get { return (ICutscene) m_cutscene;}
            }
        }
    #endregion
    //========================================================================    
    private SeasonRitual getSeasonRitualInfo(Season _season) {
        // Returns null for any other Season. seasonRitualSequence reads the result with no null
        // check, so callers must pass one of the four seasons.
        switch (_season) {
            case Season.Autumn: return this.seasonRitualAutumn;
            case Season.Spring: return this.seasonRitualSpring;
            case Season.Summer: return this.seasonRitualSummer;
            case Season.Winter: return this.seasonRitualWinter;
            default: return null;
        }
    }
    //------------------------------------------------------------------------    
    public AltarActivation getAltarActivationInfo(BranchId _branchId) {        
        // Returns null for any BranchId other than A to D.
        switch (_branchId) {
            case BranchId.A: return this.altarActivationBear;
            case BranchId.B: return this.altarActivationCrane;
            case BranchId.C: return this.altarActivationEel;
            case BranchId.D: return this.altarActivationCicada;
            default: return null;
        }
    }
    
    //------------------------------------------------------------------------    
    
    public void CS_playerMakeTwoYap() {
        // Does nothing outside play mode, so calling it from the editor while not playing starts
        // no coroutine.
        if ( ! Application.isPlaying) { return ; }                
        //----------
        StartCoroutine( playerMakeNoiseCoroutine());            
    }

    /// <summary>
    /// Starts the same two-yap coroutine and returns the constant 1 at once, without waiting for
    /// the yaps.
    /// </summary>
    private float playerMakeNoise() {
        StartCoroutine( playerMakeNoiseCoroutine());
        return 1f;
    }
    //------------------------------------------------------------------------    
#region T.coroutine.
    private IEnumerator playerMakeNoiseCoroutine() {
        
        // The emitter is moved to the player once, before both yaps. If the player moves, the
        // second yap still comes from the first position.
        this.intro.foxYap.transform.position2d( Manager.main.player.transform.position2d());                
        for (int i = 0; i < 2; ++i) {
            // Any exception from play is swallowed, so the pause and the second yap still run.
            try {
                this.intro.foxYap.play(Feedback.bank.fox.yapAtADistance);
            }
            catch (System.Exception) {  }

            // The two yaps are spaced 0.5 s apart, so the coroutine lasts about 1 s.
            yield return Wait.forSeconds(0.5f);
        }
    }
    #endregion
    //========================================================================    
    public void debugReturnToHubTeaseAltar(BranchId _branch) {
        // Play mode only. The save is set up as though every branch from A up to _branch were
        // finished, then the return sequence runs for _branch.
        if ( ! Application.isPlaying) { return ; }
        //----------
        for (BranchId id = BranchId.A; id <= _branch; id += 1) {
            // The loop walks the enum by +1 up to and including _branch; for example, _branch = C
            // marks A, B and C.
            GameSave.current.setCompleted( Quest.BranchNightmare, id);
        }
        for (BranchId id = BranchId.A; id <= _branch; id += 1) {
            GameSave.current.setCompleted( Quest.BranchWind, id);
        }
        
        // Because BranchWind is now set, a later checkRestoreCutscene can also count these
        // branches for an altar tease.
        StartCoroutine( this.fromNightmareToHubSequence( _branch));
    }
    //========================================================================    
    public void debugSeasonRitual(Season _season) {
        // Passing null as the spirit skips every step that touches a wild season spirit. The
        // stele, player, fades and cutscenes still run.
        if ( ! Application.isPlaying) { return ; }
        //----------
        StartCoroutine( seasonRitualSequence(null, _season));
    }
    //========================================================================    
    public void debugMergeWithSpirit() {
        // Play mode only. Replays the intro's merge cutscene without the rest of the intro.
        if ( ! Application.isPlaying) { return ; }    
        //----------
        StartCoroutine( debugMergeWithSpiritSequence());        
    }
    
    /// <summary>
    /// Uses the same hide-point and start-point handling as the intro's merge step. The wait after
    /// the fade-out here is fadeTime, not fadeOutWaitTime.
    /// </summary>
    private IEnumerator debugMergeWithSpiritSequence() {
        var player = Manager.main.player;
        
        Manager.ui.fade.fadeOut(fadeTime);
        yield return Wait.forSeconds( fadeTime);
        
        player.hackHideDuringCutsceneBegin(positions.hackHidePointDuringCutscene);
        this.intro.cutscenes.spiritMergeWithFox.play();
        while (this.intro.cutscenes.spiritMergeWithFox.isPlaying) {
            yield return Wait.forNextFrame;
        }
        player.hackHideDuringCutsceneEnd(positions.hackStartPointAfterCutscene);
        
        Manager.ui.fade.fadeIn(fadeTime);
        yield return Wait.forSeconds( fadeInWaitTime);
    }
    //========================================================================    
    protected override void OnEnable() {
        // The base hook is called first, then this area becomes Manager.gameplay.hub until it is
        // disabled.
        base.dummy_OnEnable();
        Manager.gameplay.hub = this;
    }
    
    /// <summary>
    /// Clears the registration, so Manager.gameplay.hub is null while no hub area is enabled.
    /// </summary>
    protected override void OnDisable() {
        base.dummy_OnDisable();
        Manager.gameplay.hub = null;
    }
    
    //------------------------------------------------------------------------    
    
    protected override void Start() {
        // initState runs before the intro check, so the intro always starts with the spirit and
        // dome hidden.
        base.dummy_Start();
        this.initState();
        
        //spirit appears
        
        if (GameSave.current.gameplayAreaShouldPlayRealWorldIntro() ) {
            // Passes true so the intro first fades out and loads region E1.
            this.spiritArrivesInRealWorldSequence(true);
        }
    }
    
    /// <summary>
    /// Resets the intro, then lets the glade portal decide whether the dead player root is active.
    /// </summary>
    private void initState() {
        this.intro.initState();
        //gladePortal
        this.gladePortal.handleDeadPlayerRootActivation( this.positions.deadPlayerRoot);
    }

    //The next function assumes we are already in the hub (to avoid huge falls duing cutscene)
    //@param _ensureLoadedAndFadeIn: Prepare the hub so as it's consistent with the cutscene to play. You should call this with 'false' if you where in nightmare n_0 because the hub should be ready then.
    public void spiritArrivesInRealWorldSequence(bool _ensureLoadedAndFadeIn = false) {
        // The coroutine runs on this MonoBehaviour, while the sequence itself lives in Intro.
        StartCoroutine( this.intro.playSequence(this, _ensureLoadedAndFadeIn) );
    }
    
    //========================================================================    
    public void teleportPlayerFromNightmareToHub(BranchId _nightmareBranch) {
        // The public entry point for a nightmare return.
        StartCoroutine( fromNightmareToHubSequence(_nightmareBranch) );
    }
    
    /// <summary>
    /// Puts the fox at the return point, marks the branch's nightmare, then plays the return
    /// cutscene matching how many nightmares are now done. It always unloads the branch's two
    /// regions at the end.
    /// </summary>
    private IEnumerator fromNightmareToHubSequence(BranchId _altarBranch) {
        //1. decide where to put the fox = in the scene
        Manager.main.player.subject.lockMove(false, PlayerCameraSubject.LockMode.XY);
        // The player is re-placed every time this runs, including when checkRestoreCutscene
        // replays it.
        Manager.main.player.initIdle(this.positions.startPointBackFromNightmare);
        
        // The branch is marked before counting, so the count includes it. For example, the first
        // nightmare ever finished gives a count of 1 and reads returns[0].
        QuestManager.setCompleted(Quest.BranchNightmare, _altarBranch);
        var nightmareDoneCount = GameSave.current.countCompleted(Quest.BranchNightmare, 0);//count all        
        
        var cutscene = this.nightmareReturn.getCutsceneDependingNightmare( nightmareDoneCount);
        if (cutscene != null) {
            var context = new NightmareReturnCutsceneContext {
                branchId = _altarBranch,
                nightmareDoneCount = nightmareDoneCount
            };
            // The context is assigned before play so the cutscene can read the branch and count.
            cutscene.context = context;
            
            // Waits 1 s before the cutscene plays.
            yield return Wait.forSeconds(fadeInWaitTime);

            cutscene.play();
            while (cutscene.isPlaying) {
                yield return Wait.forNextFrame;
            }

            // Set only when a return cutscene existed and finished. With no cutscene for this
            // count, the branch stays eligible for the replay in checkRestoreCutsceneCoroutine.
            QuestManager.setCompleted(Quest.BranchNightmareReturnDone, _altarBranch);
        }
        
        // Unloading happens after any cutscene, whether or not one played.
        Manager.streaming.ensureUnloaded(BranchIdExt.associatedRegion1(_altarBranch));
        Manager.streaming.ensureUnloaded(BranchIdExt.associatedRegion2(_altarBranch));   
    }
    
    //------------------------------------------------------------------------    
    
    public void onSeasonSpiritEnterRitualStele(SpiritController _seasonSpirit) {        
        // The ritual's season is taken from the spirit's season power.
        StartCoroutine( seasonRitualSequence(_seasonSpirit, _seasonSpirit.getSeasonPower()));
    }
    
    /// <summary>
    /// The stele starts the ritual, the player reaches it and is held, and the ritual plays behind
    /// a fade. The player then gets the season power. Optionally the main spirit is brought back to
    /// merge with the fox. Finally the branch's season quest is marked. _seasonSpirit may be null,
    /// as in debugSeasonRitual.
    /// </summary>
    private IEnumerator seasonRitualSequence(SpiritController _seasonSpirit, Season _season) {
        var spirit = this.intro.spirit;
        var seasonSpirit = _seasonSpirit;
        var season = _season;
        var player = Manager.main.player;
        var ritualStele = this.intro.ritualStele;
                
        //--------
        {
            // The stele and the optional wild spirit are told first. The player's AI takes over
            // only once the player stands on the stele.
            ritualStele.seasonRitualBegin(season);
            if (seasonSpirit) {
                seasonSpirit.seasonRitualBegin();
            }

            //wait for ritual ready
            while ( ! ritualStele.isPlayerOverlapping) {
                yield return Wait.forNextFrame;
            }
            // From this point until the end of the sequence, the player's AI holds the player in
            // Wait mode.
            player.ai.beginControl(PlayerAI.Mode.Wait);
            
            //pre ritual cutscene
            var ritualInfo = this.getSeasonRitualInfo(season);
            // Optional. With no pre-ritual cutscene, the fade-out starts right after the player
            // reaches the stele.
            if (ritualInfo.cutscenePreRitual != null) {                
                ritualInfo.cutscenePreRitual.play();
                while (ritualInfo.cutscenePreRitual.isPlaying) {
                    yield return Wait.forNextFrame;
                }
            }
            
            //fade out
            Manager.ui.fade.fadeOut(fadeTime);
            yield return Wait.forSeconds( fadeOutWaitTime);
            //need to hide after the fade because the spirit is disabled by the ritual stele the time it leaves
            if (seasonSpirit) {
                seasonSpirit.hide();
            }
            
            // The fox stays at the hide point through the ritual cutscene and the dialog wait.
            player.hackHideDuringCutsceneBegin(positions.hackHidePointDuringCutscene);
            
            //ritual cutscene
            var cutscene = ritualInfo.cutscene;
            cutscene.play();
            while (cutscene.isPlaying) {
                yield return Wait.forNextFrame;
            }
            
            //wait all subtitles are finished            
            while (Manager.audio.dialog.isPlaying) {
                // Dialog audio can outlast the cutscene, so the fox is not placed until the audio
                // has stopped as well.
                yield return Wait.forNextFrame;
            }
            
            // Each season has its own start point after the ritual.
            player.hackHideDuringCutsceneEnd(ritualInfo.startPointAfterRitual);
                        
            // This step happens while the screen is still dark.
            player.addSeasonPower(season);

            //the summer special case            
            if (season == Season.Summer) {
                // Summer activates the dead player root and adds Power.Spirit. Every other season
                // removes SpiritReceptacle; all seasons get it back near the end of this sequence.
                positions.deadPlayerRoot.SetActive(true);
                player.addPower(PlayerController.Power.Spirit);
            } else {
                // The power removed here is given back only after the merge steps, whatever the
                // season.
                player.removePower(PlayerController.Power.SpiritReceptacle);
            }
            
            //place the spirit in the scene
            if (ritualInfo.cutsceneMergePostRitual != null) {
                // Only seasons with a merge cutscene use the main spirit. It is set up at the
                // merge point under waiting AI, with its camera subject on and the delimiter up,
                // before the fade-in.
                spirit.gameObject.SetActive(true);
                spirit.appear( positions.startPointSpiritMergeWithPlayer.position2d(), false);
                spirit.ai.beginControl(SpiritAi.Mode.Waiting);
                spirit.subjectEnabled(true);
                this.intro.invisibleCollisionDelimiter.SetActive(true);
            }
                        
            //if a wild spirit, set it in the wait before aggro, so that the player can run without being disturbed
            if (seasonSpirit) {
                // The wild spirit's ritual end comes before the hub transition.
                seasonSpirit.seasonRitualEnd();
            }            
            // The transition is started but not awaited. The 0.2 s wait then keeps the coroutine
            // here for a short time before the stele's ritual end.
            Manager.streaming.transitionToHub();
            //loading more will avoid failing of next frame loading + make us stay in the game for a small while
            yield return Wait.forSeconds(0.2f);
            ritualStele.seasonRitualEnd(season);
            
            
            //post ritual cutscene (which shoule include the he fade in and out if there is no merge)
            if (ritualInfo.cutscenePostRitual != null) {                
                // When there is no post-ritual cutscene, a plain 1 s fade-in takes its place.
                ritualInfo.cutscenePostRitual.play();
                while (ritualInfo.cutscenePostRitual.isPlaying) {
                    yield return Wait.forNextFrame;
                }
            } else {
                Manager.ui.fade.fadeIn(fadeTime);
                yield return Wait.forSeconds( fadeInWaitTime);                
            }
                        
            //spirit coming to the player if needed
            if (ritualInfo.cutsceneMergePostRitual != null) {
                // The spirit baits the fox until it is within 2.5 units of the player. For
                // example, spirit at (10,0) and player at (8,0) are 2 apart, so the loop ends
                // after its single guaranteed frame.
                spirit.ai.endControl();                
                spirit.goToBaitFoxState();
                // A do-while, so at least one frame passes even when the spirit is already close.
                do {
                    yield return Wait.forNextFrame;
                } while( Vector2.Distance( spirit.transform.position2d(), player.transform.position2d()) > 2.5f);

                // The spirit is stopped before the fade-out.
                spirit.ai.beginControl(SpiritAi.Mode.Waiting);
                
                //fade out
                Manager.ui.fade.fadeOut(fadeTime);
                yield return Wait.forSeconds( fadeOutWaitTime);                
                // Everything set up for the merge is undone while the screen is dark: the
                // delimiter, the camera subject, the visibility and the active state.
                this.intro.invisibleCollisionDelimiter.SetActive(false);
                spirit.subjectEnabled(false);
                spirit.hide();
                spirit.gameObject.SetActive(false);
                
                //spirit comes back
                if (ritualInfo.cutsceneSpiritBackInPlayer != null) {                
                    // Optional, and played while the screen is still dark.
                    ritualInfo.cutsceneSpiritBackInPlayer.play();
                    while (ritualInfo.cutsceneSpiritBackInPlayer.isPlaying) {
                        yield return Wait.forNextFrame;
                    }
                }
                
                //fade in and let the player say its round
                Manager.ui.fade.fadeIn(fadeTime);
                yield return Wait.forSeconds( fadeInWaitTime);
                
                //dialog
                ritualInfo.cutsceneMergePostRitual.play();
            }
            
            //-------
            player.addPower(PlayerController.Power.SpiritReceptacle);            
            // The player's AI is released only after the receptacle power is back.
            player.ai.endControl();

            
            // The season's quest is recorded against the branch that QuestManager.seasonToBranch
            // gives for it.
            var branch = QuestManager.seasonToBranch(season);
            QuestManager.setCompleted(Quest.BranchSeason, branch);
            
            //open path C if summer for the first time
            if (branch == BranchId.D) {
                // Only the season that maps to branch D also completes Part1Ritual.
                QuestManager.setCompleted(Quest.Part1Ritual);
            }
        }
    }

    //========================================================================    
    #region IEventListener<HubGameplayAreaEvent>
        void IEventListener<HubGameplayAreaEvent>.onEvent(HubGameplayAreaEvent _event) {
            // Only NotSoCloseDialogTriggered is handled, and other event types are ignored. The
            // explicit interface form means the method is reachable only through IEventListener.
            switch (_event.type) {
                case HubGameplayAreaEvent.Type.NotSoCloseDialogTriggered: {
                    this.intro.notSoCloseEventDone = true;
                }
                break;
            }
        }
    #endregion

    //------------------------------------------------------------------------    
    
    internal HubBranchBlocker getBlocker(BranchId _fromBranchId) {
        // Returns null for any BranchId other than A to D.
        switch (_fromBranchId) {
            case BranchId.A: return this.blockerBranchA;
            case BranchId.B: return this.blockerBranchB;
            case BranchId.C: return this.blockerBranchC;
            case BranchId.D: return this.blockerBranchD;
            default: return null;
        }
    }
    
    /// <summary>
    /// Branches A and C use the right exit. B, D and any other value, including None, fall to the
    /// left exit.
    /// </summary>
    internal WindStoneTravel getEntrance(BranchId _fromBranchId) {
        switch (_fromBranchId) {
            case BranchId.A: 
            case BranchId.C: 
            return this.windstoneTravelExitRight;
            
            default: return this.windstoneTravelExitLeft;
        }
    }
    //------------------------------------------------------------------------    
    
    internal void checkRestoreCutscene() {
        // Runs both restore passes as a coroutine on this component.
        StartCoroutine( checkRestoreCutsceneCoroutine());
    }
    
    /// <summary>
    /// Two passes over branches A to D. The first replays a missed nightmare return for each branch
    /// whose nightmare is done but whose return and altar are not. The second, run only when more
    /// than one nightmare is done, plays the altar tease for each branch with both nightmare and
    /// windstone done and the altar not yet revealed. Branches are handled one at a time, each
    /// finished before the next starts.
    /// </summary>
    private IEnumerator checkRestoreCutsceneCoroutine() {
        //check if a nightmare is done in the past but its associated altar is still off
        //then play return cutscene
        for (BranchId branch = BranchId.A; branch <= BranchId.D; branch += 1) {
            // For example, with nightmares A and B done, A's return already played and no altar
            // activated, only B is replayed.
            bool nightmare = GameSave.current.isCompleted(Quest.BranchNightmare, branch);
            bool nightmareReturnDone = GameSave.current.isCompleted(Quest.BranchNightmareReturnDone, branch);
            bool altarDone = GameSave.current.isCompleted(Quest.BranchAltarActivated, branch);
            
            // A branch whose altar is already activated is skipped even if its return never
            // played.
            if (nightmare && ! nightmareReturnDone
            && altarDone == false) {
                // Waits 0.5 s before each replay.
                yield return Wait.forSeconds(0.5f);//wait for other things
                // Yielding the nested StartCoroutine makes this pass wait until that return
                // sequence has finished, including its region unloads.
                yield return StartCoroutine( this.fromNightmareToHubSequence(branch));
            }
        }
        
        //tease altar
        
        var nightmareDoneCount = GameSave.current.countCompleted(Quest.BranchNightmare, 0);
        // A single completed nightmare never triggers a tease.
        if (nightmareDoneCount > 1) {            
            //check if a branch is fully done and play tease such as
            for (BranchId branch = BranchId.A; branch <= BranchId.D; branch += 1) {                        
                bool nightmare = GameSave.current.isCompleted(Quest.BranchNightmare, branch);
                bool windstoneDone = GameSave.current.isCompleted(Quest.BranchWind, branch);
                bool altarRevealed = GameSave.current.isCompleted(Quest.BranchAltarRevealed, branch);
                
                // For example, with nightmares A and B done, wind done only on B and nothing
                // revealed, only B's tease plays.
                if (nightmare) {
                    //branch done but not revealed
                    if (windstoneDone) {//must have a wind stone done
                        //not yet see it
                        if (altarRevealed == false) {
                            // Each tease finishes before the next branch is checked.
                            yield return StartCoroutine( this.playSingleTeaseAltarSequence( branch));
                        }
                    }
                }
            }
        }
    }
    
    //------------------------------------------------------------------------    
    
    private IEnumerator playSingleTeaseAltarSequence(BranchId _branchId) {
        // Does nothing when Manager.gameplay is not set. Otherwise it fades out, shows the loading
        // screen and loads the branch's tease region.
        if (Manager.gameplay) {
            Manager.ui.fade.fadeOut(fadeTime);
            Manager.ui.loadingScreen.show();
            yield return Wait.forSeconds( fadeTime);

            // The tease region comes from the branch.
            var altarTeaseRegion = _branchId.altarTeaseRegion();
            yield return Manager.streaming.transitionToRegion( null, altarTeaseRegion);
            
            Manager.ui.loadingScreen.hide();
            
            // When no handler exists for the branch, no cutscene plays and no quest is marked.
            var teaseHandler = Manager.gameplay.getAltarTeaseHandler( _branchId);
            if (teaseHandler != null) {
                var cutscene = teaseHandler.cutscene;
                cutscene.play();
                while (cutscene.isPlaying) {
                    yield return Wait.forNextFrame;
                }
                // The handler marks its own quest after its cutscene has finished.
                teaseHandler.setQuestCompleted();
                GameSave.current.isCompleted(Quest.BranchAltarRevealed, (BranchId) BranchId.None);//for all branches
                //mark return cutscene as done
                QuestManager.setCompleted(Quest.BranchNightmareReturnDone, _branchId);
                // The return for this branch is marked done above, so the first pass of
                // checkRestoreCutsceneCoroutine will not replay it. The tease region is unloaded
                // only in this found-handler path.
                Manager.streaming.ensureUnloaded(altarTeaseRegion);
            }
        }
    }
}
}
