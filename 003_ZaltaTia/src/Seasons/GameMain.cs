/*
 * Boots the game and runs its top-level flow. Awake registers the inspector-assigned managers with
 * the static Manager registry, loads options and preloads shaders. Start then either stays in
 * place when running from a debug scene or goes down the title-menu path with the splash screen. A
 * launch runs as a small step machine: launch builds GameLaunchData from the current save and asks
 * for the world load, launchStep2 resolves the required pages, fires onPreLaunch and starts
 * monitored loading, and launchStep3 unloads the boot and intro scenes and fires onPostLaunch.
 * Pause, input blocking and intro begin/end are guarded by flags, so repeated calls do nothing and
 * the begin/end calls to InControl stay paired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using Swing;
using ZaltaTia;
using Swing.Farseer;

namespace ZaltaTia.Seasons
{
    public abstract class GameMain : BaseMonoBehaviour
    {
        // Const.
        private const CursorLockMode cursorLockMode = CursorLockMode.Confined;
        /// <summary>
        /// Pausing sets Time.timeScale to this value rather than zero, so scaled time still
        /// advances very slowly; unpause puts it back to 1.
        /// </summary>
        private const float timeScalePaused = 0.001f;

                
        #region Setup

        protected override void Awake()
        {
            base.Awake();

            // Set before any page is known, so a later setPlayerPage only pushes rich presence
            // when the first page's region differs from E3.
            playerRegionId = RegionId.E3;

            // Manager.main and Manager.data are assigned inside initManagers, so it must run
            // before anything below that reads them.
            initManagers();

            AppOptions.load();
            UserOptions.load();
            UserOptions.applyScreenSettings();
            Cursor.lockState = cursorLockMode;

            Manager.render.tryPreloadShaders();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void Start()
        {
            base.Start();

            onBoot();
        }

        protected override void Update()
        {
            base.Update();

            // Re-read every frame so a change to RenderOptions.capFrameRate takes effect on the
            // next Update; -1 lets Unity use the platform's default frame rate.
            Application.targetFrameRate = RenderOptions.capFrameRate ? 60 : -1;
            // Reapplied every frame, so the cursor is confined again even if something else
            // changed lockState.
            Cursor.lockState = cursorLockMode;            
        }

        #endregion                

        #region Flow

        // Pauses and unpauses the game.
        public bool isTimeFrozen { get; private set; }
        public bool isPaused { get { return paused; } }
        private bool paused;

        /// <summary>
        /// If set to true, it won't auto-pause on focus lost.
        /// </summary>
        public bool avoidPause { get; set; }

        /// <summary>
        /// Does nothing if already paused. Otherwise it pauses dialog audio and cutscenes and slows
        /// time, with the paused flag set first.
        /// </summary>
        public void pause()
        {
            if (paused)
            {
                return;
            }

            paused = true;
            Manager.audio.dialog.pause();
            Manager.cutscene.pause();
            Time.timeScale = timeScalePaused;
            isTimeFrozen = true;
        }

        /// <summary>
        /// Mirror of pause: does nothing unless paused, then resumes dialog audio and cutscenes and
        /// restores normal time.
        /// </summary>
        public void unpause()
        {
            if (!paused)
            {
                return;
            }

            paused = false;
            Manager.audio.dialog.unpause();
            Manager.cutscene.unpause();
            Time.timeScale = 1;
            isTimeFrozen = false;
        }

        /// <summary>
        /// Resets only these five managers, skipping any that are unassigned. The fading
        /// return-to-menu sequence calls it once the world and player are unloaded.
        /// </summary>
        public void resetManagers()
        {
            if (gameplayManager)
            {
                gameplayManager.reset();
            }

            if (cameraManager)
            {
                cameraManager.reset();
            }

            if (rumbleManager)
            {
                rumbleManager.reset();
            }

            if (updateManager)
            {
                updateManager.reset();
            }

            if (physicsWorld)
            {
                physicsWorld.reset();
            }
        }

        #endregion

        #region Managers

        /// <summary>
        /// Inspector-assigned references. initManagers skips any that are null, but seasonsManager
        /// is used without a check in launch and playIntro, so it has to be set.
        /// </summary>
        [Header("Managers")]
        [SerializeField]
        private DataMain dataMain;

        [SerializeField]
        private SteamManager steamManager;

        [SerializeField]
        private RenderManager renderManager;

        [SerializeField]
        private CameraManager cameraManager;

        [SerializeField]
        private SeasonsManager seasonsManager;

        [SerializeField]
        private StreamingManager streamingManager;

        [SerializeField]
        private GameplayManager gameplayManager;

        [SerializeField]
        private PhysicsWorld physicsWorld;

        [SerializeField]
        private FeedbackManager feedbackManager;

        [SerializeField]
        private AudioManager audioManager;

        [SerializeField]
        private RumbleManager rumbleManager;

        [SerializeField]
        private UIManager uiManager;

        [SerializeField]
        private UpdateManager updateManager;

        [SerializeField]
        private CutsceneManager cutsceneManager;

        [SerializeField]
        private InGameLog inGameLog;

        // Player.
        [NonSerialized]
        public PlayerController player;

        [NonSerialized]
        public SpiritController playerSpirit;

        /// <summary>
        /// Initialization runs in this fixed order: registry entries first, then the
        /// platform-independent managers, then the gameplay managers. Optional managers are skipped
        /// when unassigned.
        /// </summary>
        private void initManagers()
        {
            // Game instance.
            Manager.main = this;

            // Data.
            Manager.data = dataMain;

            // Platform independent managers.
            if (inGameLog)
            {
                inGameLog.init();
            }

            if (steamManager)
            {
                steamManager.init();
            }

            // Save and platform services are reached through Manager and are initialized on every
            // run, not through serialized fields.
            Manager.save.init();

            Manager.platform.init();

            if (streamingManager)
            {
                streamingManager.init();
            }

            if (audioManager)
            {
                audioManager.init();
            }

            if (cameraManager)
            {
                cameraManager.init();
            }

            if (feedbackManager)
            {
                feedbackManager.init();
            }

            if (renderManager)
            {
                renderManager.init();
            }

            if (seasonsManager)
            {
                seasonsManager.init();
            }

            if (uiManager)
            {
                uiManager.init();
            }

            // Gameplay managers
            if (physicsWorld)
            {
                physicsWorld.init();
            }

            if (gameplayManager)
            {
                gameplayManager.init();
            }

            if (rumbleManager)
            {
                rumbleManager.init();
            }

            if (updateManager)
            {
                updateManager.init();
            }

            if (cutsceneManager)
            {
                cutsceneManager.init();
            }
        }

        #endregion                

        #region Scenes

        /// <summary>
        /// Does nothing while Manager.world is unset. Otherwise whatever findLdPage returns, null
        /// included, goes to the page overload.
        /// </summary>
        public void setPlayerPage(Scene _scene)
        {
            if (Manager.world)
            {
                setPlayerPage(Manager.world.findLdPage(_scene));
            }
        }

        /// <summary>
        /// Updates the player's page, region and region id together. Example: a page whose region
        /// is null gives region null and id E0, and so does a null page.
        /// </summary>
        public void setPlayerPage(StreamingPage _page)
        {
            RegionId oldRegionId = playerRegionId;

            if (_page)
            {
                // New page.
                playerPage = _page;
                playerRegion = playerPage.region;
                playerRegionId = playerRegion ? playerRegion.id : RegionId.E0;
            }
            else
            {
                // No page.
                playerPage = null;
                playerRegion = null;
                playerRegionId = RegionId.E0;
            }

            // Rich presence.
            if (playerRegionId != oldRegionId)
            {
                // Rich presence is only sent when the region id actually changes, so moving
                // between pages of the same region sends nothing.
                Manager.platform.setRichPresenceRegion(playerRegionId);
            }
        }

        public StreamingPage playerPage { get; private set; }
        public StreamingRegion playerRegion { get; private set; }
        public RegionId playerRegionId { get; private set; }

        #endregion

        #region Save

        public bool isQuitting { get; set; }

        /// <summary>
        /// Saving is refused only while a cutscene is playing.
        /// </summary>
        public bool allowSave
        {
            get
            {
                if (Manager.cutscene.isPlayingCutscene)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Exiting follows exactly the same rule as saving.
        /// </summary>
        public bool allowExit { get { return allowSave; } }

        #endregion

        #region Launch/Exit

        // Setup.        

        private enum LaunchStep
        {
            Invalid,
            Step1,
            Step2,
            Step3,
            Done,
        }

        /// <summary>
        /// Starts at Invalid, the enum default, and moves Step1, Step2, Step3, Done through
        /// goToLaunchStep.
        /// </summary>
        private LaunchStep launchStep;

        /// <summary>
        /// In a debug scene it only marks the screen InGame and returns, leaving whatever scene is
        /// open in place. Otherwise it records splash boot behaviour and goes down the title path
        /// with the splash pending.
        /// </summary>
        private void onBoot()
        {
            gameScreen = GameScreen.InGame;

            if (isDebugScene)
            {
                return;
            }

            AppOptions.appBootBehaviour = AppBootBehaviour.SplashScreen;
            goToSplashScreen();
        }

	    /// <summary>
	    /// Clears any loaded world first, then seeds checkpoints from the current save. It either
	    /// plays the intro, if the intro cutscene quest is not complete, or launches from the saved
	    /// region and page.
	    /// </summary>
	    public void startGame()
	    {
            Manager.streaming.unloadWorld();

            gameScreen = GameScreen.InGame;

            GameSave saveGame = GameSave.current;

            // Init checkpoint manager.
            CheckpointManager.initFromSave(saveGame);

            if (!saveGame.isCompleted(Quest.CutsceneIntro))
            {
                playIntro();
                return;
            }

            RegionId regionId = saveGame.lastRegion;

            // Example: a save with lastRegion E0 and SpiritIntro complete is rewritten to region
            // E1, page -1, and the launch below reads those updated values.
            if (regionId == RegionId.E0 && saveGame.isCompleted(Quest.SpiritIntro))
            {
                // Once the spirit intro is done, resume from the first region.
                saveGame.lastRegion = RegionId.E1;
                saveGame.lastPage = -1;
            }

            launch(GameLaunchContext.Game, saveGame.lastRegion, saveGame.lastPage);
	    }

        public GameLaunchData launchData { get; private set; }

        public Action<GameLaunchData> onPreLaunch;
        public Action<GameLaunchData> onPostLaunch;

        /// <summary>
        /// Once Done, only Step1 is accepted, so a new launch can restart the machine while later
        /// steps of an old one are ignored. Entering Done clears avoidPause.
        /// </summary>
        private void goToLaunchStep(LaunchStep _step)
        {
            // Can't go back once it is done.
            if (launchStep == LaunchStep.Done && _step != LaunchStep.Step1)
            {
                return;
            }

            launchStep = _step;

            switch (launchStep)
            {
                case LaunchStep.Done:
                {
                    avoidPause = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Only the Game context fills launch data from the save; any other context keeps the
        /// default data. The data is stored before the season is set so callbacks can read it.
        /// GameOver goes through the faded coroutine; other contexts load the world directly and
        /// run launchStep2 from the load callback.
        /// </summary>
        private void launch(GameLaunchContext _context, RegionId _regionId, int _pageIndex = -1)
	    {
            // State 1.
            goToLaunchStep(LaunchStep.Step1);

            GameLaunchData launchData = new GameLaunchData();

            switch (_context)
            {
                case GameLaunchContext.Game:
                {
                    GameSave saveGame = GameSave.current;
                    launchData.startSeason = saveGame.lastSeason;
                    launchData.availableSeasons = saveGame.getAvailableSeasons();
                    // The player starts as the spirit when part 1 of the save is complete.
                    launchData.playerIsSpirit = saveGame.part1Complete;
                    launchData.checkpointId = saveGame.checkpointId;
                    launchData.checkpointSpawnRight = saveGame.checkpointFacingRight;
                    launchData.checkpointRegion = _regionId;
                    break;
                }
            }

            this.launchData = launchData;

            // Set season.            
            seasonsManager.setLaunchSeason(launchData.startSeason);

            // Proceed.
            if (_context == GameLaunchContext.GameOver)
            {
                // Fade out...
                StartCoroutine(launchSequence(_context, _regionId, _pageIndex));
                // On this path the coroutine drives the remaining steps and ends by setting Done
                // itself.
                return;
            }
            
            // Load required cores and first page.
            Manager.streaming.loadWorld((_s) =>
            {
                // State 2.
                launchStep2(_context, _regionId, _pageIndex);
            }, true);

            // Set as soon as the load has been requested, without waiting for the callback.
            goToLaunchStep(LaunchStep.Done);
	    }

        /// <summary>
        /// Blocks both input kinds, fades to black and shows the loading screen. It polls every
        /// frame until the world load callback fires, then runs launchStep2 and waits for
        /// launchStep3 to set Step3 before hiding the loading screen.
        /// </summary>
        private IEnumerator launchSequence(GameLaunchContext _context, RegionId _regionId, int _pageIndex)
        {
            disableInGameInput();
            disableInMenuInput();

            // Loading screen.
            yield return Manager.ui.fade.fadeOut(1, true,
                effectType: UIFadeEffect.Type.BlackFade);

            Manager.ui.loadingScreen.show(true, true);

            // Load required cores and first page.
            bool loadingDone = false;

            Manager.streaming.loadWorld((_s) =>
            {
                loadingDone = true;
            }, true);

            while (!loadingDone)
            {
                yield return Wait.forNextFrame;
            }

            // Launch.
            launchStep2(_context, _regionId, _pageIndex);

            // Wait.
            while (launchStep != LaunchStep.Step3)
            {
                // launchStep3 is the completion callback handed to monitorLoad, so this loop lasts
                // until that monitoring calls back.
                yield return Wait.forNextFrame;
            }

            // Hide loading screen.
            yield return Manager.ui.loadingScreen.hide(0.2f);

            // Screen flash in.
            Manager.ui.fade.fadeIn(1, true,
                effectType: UIFadeEffect.Type.BlackFade);

            // The fade-in above is not awaited, so input returns while the screen is still fading
            // in.
            enableInMenuInput();
            enableInGameInput();

            goToLaunchStep(LaunchStep.Done);
        }

        /// <summary>
        /// getPages fills requiredPages for the region and page index. The result is logged, the
        /// first page sets the spawn, onPreLaunch runs, the player and pages are loaded, and
        /// monitorLoad is set to call launchStep3.
        /// </summary>
        private void launchStep2(GameLaunchContext _context, RegionId _regionId, int _pageIndex)
	    {
            goToLaunchStep(LaunchStep.Step2);

            // Status.
            StreamingManager streaming = Manager.streaming;
            StreamingWorld World = Manager.world;

            // Setup result.
            List<StreamingPage> requiredPages = new List<StreamingPage>();

            // Setup spawns.
            StreamingManager.GetPagesResult pagesResult = streaming.getPages(requiredPages, _regionId, _pageIndex,
                Manager.data.streaming.preloadAllPages);

            // Log required pages.
            // Show load request.
            var sb = new System.Text.StringBuilder();
            sb.AppendFormat("[{0}] GameMain.launch (context: {1}, region: {2}, page {3})", Time.frameCount, _context, _regionId, _pageIndex);
            sb.AppendFormat("\n\tstart region: '{0}'", _regionId.label());

            if (pagesResult == StreamingManager.GetPagesResult.OK)
            {
                // The custom numeric format prints "s" for zero or positive and nothing for
                // negative values, applied to Count-2. Example: 1 page gives -1, printed as "1
                // page"; 2 pages give 0, printed as "2 pages"; 0 pages gives "0 page".
                sb.AppendFormat(", {0} page{1:s;''}", requiredPages.Count, requiredPages.Count - 2);
                foreach (var p in requiredPages)
                {                    
                    sb.AppendFormat("\n\t\t{0}", p.name);
                }
            }
            else
            {
                // When the lookup fails, the result name is appended in orange Unity rich text and
                // no page names are listed.
                sb.AppendFormat(" - <color=orange>{0}</color>", pagesResult);
            }            
            
            Debug.Log(sb, this);

            // Setup launch data.
            {
                GameLaunchData launchData = this.launchData;

                // Player spawn ordering.
                if (requiredPages.Count > 0)
                {
                    // The spawn comes from the first required page. The player faces right when
                    // the spawn's right axis points along world right; a spawn turned 180° about Y
                    // has right (-1,0,0), a dot product of -1, so the player faces left.
                    Transform spawn = requiredPages[0].spawnPoint;
                    launchData.playerSpawnPos = spawn.position;
                    launchData.playerSpawnRight = Vector3.Dot(spawn.right, Vector3.right) > 0;
                }
                else
                {
                    // With no pages there is no spawn position and the player faces right.
                    launchData.playerSpawnPos = null;
                    launchData.playerSpawnRight = true;
                }

                // Commit data.
                this.launchData = launchData;

                // Prepare launch.
                if (onPreLaunch != null)
                {
                    // Listeners see the final spawn fields before the player and pages are loaded.
                    onPreLaunch(launchData);
                }
            }

            // Load player.
            Manager.streaming.loadPlayer();

            // Load pages.
            StreamingExtensions.ensureLoaded(requiredPages);

            // Setup monitoring.
            List<SubScene> requiredFeatures = new List<SubScene>
            {
                Manager.streaming.scenePlayer
            };

            // The player scene is monitored together with the pages, and launchStep3 is the
            // callback passed in.
            Manager.streaming.monitorLoad(_regionId, requiredPages, requiredFeatures, launchStep3);
        }

        /// <summary>
        /// Marks Step3, which releases launchSequence's wait loop. It unloads the boot and intro
        /// scenes and hands the stored launch data to onPostLaunch.
        /// </summary>
        private void launchStep3()
        {
            goToLaunchStep(LaunchStep.Step3);
            
            // Load complete.
            // Cleanup.
            Manager.streaming.unloadBoot();
            Manager.streaming.unloadIntro();

            // Launch.
            if (onPostLaunch != null)
            {
                onPostLaunch(launchData);
            }            
        }

        /// <summary>
        /// Always the immediate, non-fading path, with the splash screen pending.
        /// </summary>
        public void goToSplashScreen()
        {
            goToMainMenuInternal(true);
        }

        /// <summary>
        /// Title menu without the splash screen, faded only when asked.
        /// </summary>
        public void goToMainMenu(bool _fade = false)
        {
            goToMainMenuInternal(showSplashScreen: false, _fade: _fade);
        }

        /// <summary>
        /// Stops cutscenes, all dialog and background music.
        /// </summary>
        private void stopAllPlayingMedia()
        {
            Manager.cutscene.stopAll();
            Manager.audio.dialog.stopAll();
            Manager.audio.stopBackgroundMusicPlay();
        }

        #endregion

        #region Main Menu Listeners

        readonly List<IMainMenuListener> listeners = new List<IMainMenuListener>();

        public void register(IMainMenuListener _listener)
        {
            listeners.addOnce(_listener);
        }

        public void unregister(IMainMenuListener _listener)
        {
            listeners.Remove(_listener);
        }

        private void notifyListeners()
        {
            // Listeners are called while the list is being enumerated, so a listener must not
            // register or unregister inside onReturnToMainMenu, because changing a List<T> during
            // foreach throws.
            if (listeners.isNullOrEmpty()) return;
            foreach(IMainMenuListener l in listeners)
            {
                l.onReturnToMainMenu();
            }
        }

        #endregion

        #region Back To Title

        /// <summary>
        /// Listeners are notified before either path. The immediate path switches to the title
        /// menu, stops media, sets the season to Summer and sets splashScreenShown to the opposite
        /// of showSplashScreen, so passing true leaves the splash pending. It then loads the boot
        /// scene. Unlike the faded path it does not reset managers or touch input.
        /// </summary>
        private void goToMainMenuInternal(bool showSplashScreen, bool _fade = false)
        {
            notifyListeners();

            if (_fade)
            {
                StartCoroutine(goToMainMenuInternalSequence(showSplashScreen));
                return;
            }

            // Flow.
            gameScreen = GameScreen.TitleMenu;
                        
            stopAllPlayingMedia();

            // Season.
            Manager.seasons.setLaunchSeason(Season.Summer);

            // Show splash screen if requested.
            AppBootSequence.splashScreenShown = !showSplashScreen;

            // Boot.
            Manager.streaming.sceneBoot.ensureLoaded((s) =>
            {
                // Runs once the boot scene is loaded, so world, player and intro are only dropped
                // after boot is in place.
                Manager.streaming.unloadWorld();
                Manager.streaming.unloadPlayer();

                Manager.streaming.unloadIntro();
            }, true);
        }

        #endregion

        #region Game Screen

        public GameScreen gameScreen { get; private set; }
        public bool isInGame { get { return gameScreen == GameScreen.InGame; } }
        public bool isInIntro { get { return gameScreen == GameScreen.InIntro; } }

        /// <summary>
        /// Does nothing if already in the intro. Otherwise it marks the intro screen and blocks
        /// menu and in-game input.
        /// </summary>
        public void introBegin()
        {
            if (gameScreen == GameScreen.InIntro)
            {
                return;
            }

            gameScreen = GameScreen.InIntro;
            disableInMenuInput();
            disableInGameInput();
        }

        /// <summary>
        /// Only acts while in the intro: returns to InGame and lifts the input blocks.
        /// </summary>
        public void introEnd()
        {
            if (gameScreen != GameScreen.InIntro)
            {
                return;
            }

            gameScreen = GameScreen.InGame;
            enableInMenuInput();
            enableInGameInput();
        }

        #endregion

        #region Input

        /// <summary>
        /// These flags make sure each begin call on InControl's InputManager is matched by exactly
        /// one end call, however often the wrappers are called.
        /// </summary>
        private bool inputInGameDisabled;
        private bool inputInMenuDisabled;

        private void disableInGameInput()
        {
            if (inputInGameDisabled)
            {
                return;
            }

            inputInGameDisabled = true;
            InControl.InputManager.beginDisableInGameInput();
        }

        private void enableInGameInput()
        {
            if (!inputInGameDisabled)
            {
                return;
            }

            inputInGameDisabled = false;
            InControl.InputManager.endDisableInGameInput();
        }

        private void disableInMenuInput()
        {
            if (inputInMenuDisabled)
            {
                return;
            }

            inputInMenuDisabled = true;
            InControl.InputManager.beginDisableInMenuInput();
        }

        private void enableInMenuInput()
        {
            if (!inputInMenuDisabled)
            {
                return;
            }

            inputInMenuDisabled = false;
            InControl.InputManager.endDisableInMenuInput();
        }

        /// <summary>
        /// Same steps as the immediate path. It skips the fade-out when the screen is already
        /// opaque, resets managers inside the boot-loaded callback, and waits for the fade-in
        /// before giving input back.
        /// </summary>
        private IEnumerator goToMainMenuInternalSequence(bool _showSplashScreen)
        {
            // Enter main menu.
            gameScreen = GameScreen.TitleMenu;

            disableInGameInput();
            disableInMenuInput();

            // Loading screen.
            if(!Manager.ui.fade.fadeOpaque)
            {
                yield return Manager.ui.fade.fadeOut(1, true,
                    effectType: UIFadeEffect.Type.BlackFade);
            }

            Manager.ui.loadingScreen.show(true, true);

            // Unload stuff and switch context.
            stopAllPlayingMedia();

            // Season.
            Manager.seasons.setLaunchSeason(Season.Summer);

            // Show splash screen if requested.
            AppBootSequence.splashScreenShown = !_showSplashScreen;

            // Boot.
            bool loadingDone = false;

            Manager.streaming.sceneBoot.ensureLoaded((s) =>
            {
                Manager.streaming.unloadWorld();
                Manager.streaming.unloadPlayer();

                Manager.streaming.unloadIntro();

                // Managers are reset only after world, player and intro are unloaded.
                Manager.main.resetManagers();

                loadingDone = true;
            }, true);

            while (!loadingDone)
            {
               yield return Wait.forNextFrame;
            }
                        
            // Hide loading screen.
            yield return Manager.ui.loadingScreen.hide(0.2f);

            // Screen flash in.
            yield return Manager.ui.fade.fadeIn(1, true,
                effectType: UIFadeEffect.Type.BlackFade);

            enableInMenuInput();
            enableInGameInput();
        }

        #endregion

        #region Intro

        /// <summary>
        /// Forces Summer, enters the intro with input blocked, and unloads the boot scene only once
        /// the intro scene is loaded.
        /// </summary>
        private void playIntro()
        {
            seasonsManager.setLaunchSeason(Season.Summer);
            introBegin();

            // Disable boot scene.
            Manager.streaming.sceneIntro.ensureLoaded((s) =>
            {
                Manager.streaming.unloadBoot();
            }, true);
        }

        #endregion

        #region State Completion Callbacks

        /// <summary>
        /// Ends the intro, which restores input, drops the intro scene and launches the Game
        /// context into region E3 at page -1.
        /// </summary>
        public void onIntroCutsceneFinished()
        {
            // End.            
            introEnd();
            Manager.streaming.unloadIntro();
            launch(GameLaunchContext.Game, RegionId.E3);
        }

        /// <summary>
        /// This clears the spawn location and the checkpoint.
        /// </summary>
        public void clearSpawnPointAndCheckpoint()
        {
            // Copies the current launchData, removes the spawn position and sets checkpointId to
            // -1, then stores it back.
            GameLaunchData data = launchData;
            data.playerSpawnPos = null;
            data.checkpointId = -1;
            launchData = data;
        }

        #endregion                                 

        #region Debug

        /// <summary>
        /// Checks whether this game is running in an arbitrary scene.
        /// </summary>
        public bool isDebugScene
        {
            get
            {
                // True for any hosting scene not named "managers"; onBoot then skips the splash
                // and title flow.
                return gameObject.scene.name != "managers";
            }
        }

        #endregion
    }
}
