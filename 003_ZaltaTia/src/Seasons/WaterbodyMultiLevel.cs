/*
 * Moves a water surface up and down between a fixed set of levels, and switches the surface
 * between liquid and ice with the seasons. Rain-tree calls to addWater or removeWater set
 * prevState and stateInd and reset the cursor t. Update then advances t along an ease-in-out curve
 * and lerps between the two entries of waterLevelOffsets. When the move ends, the target level is
 * archived and the registered objects are messaged. The freeze state runs on its own track: a
 * season transition starts a coroutine that lerps solidLiquidFactor, and its setter pushes the
 * value to the surfaces and the collider. Cutscene members drive the same offsets directly from a
 * fractional cursor, and an archived level, when present, replaces startLevelIndex in Start.
 */
namespace ZaltaTia.Seasons
{
    using System.Collections;
    using System.Collections.Generic;

    using Swing.Geometry;
    using Tellelia.Geometry;

    using UnityEngine;

    /// <summary>
    /// The season-start listener is registered only between OnEnable and OnDisable, so a disabled
    /// waterbody misses freeze and thaw starts and keeps its current solid or liquid state.
    /// </summary>
    public abstract class WaterbodyMultiLevel : BaseMonoBehaviour,
        IEventListener<StickingShapeEvent>, IRainTreeTarget, IArchiveClient, ISeasonTransitionStartListener
    {
        // nb of states (depth) (including 0 meters level = fully dry)
        public int nbState = 4;

        // time in second to reach low or high levelRoots
        [Tooltip("Time in second to reach low or high level")]
        public float[] duration = { 3, 3, 3, 3 };

        // 0: normal levelIndex (bank common level entry), if 3 dry start
        public int startLevelIndex;
        /// <summary>
        /// Level the surface is moving from. Together with stateInd it indexes waterLevelOffsets in
        /// applyCursor, so both must stay below that array's length.
        /// </summary>
        private int prevState;
        /// <summary>
        /// Target level while moving and current level when idle, kept in 0..nbState-1. addWater
        /// and removeWater step it by one, and only canAddWater and canRemoveWater guard those
        /// steps.
        /// </summary>
        private int stateInd;
        /// <summary>
        /// UpdatingLevel lasts from addWater or removeWater until the frame on which t reaches 1.
        /// updateState does nothing in Idle.
        /// </summary>
        private State state = State.Idle;

        /// <summary>
        /// Vertical offsets from this transform's position, one per level. Since prevState and
        /// stateInd index it, it needs at least nbState entries; the default four matches nbState =
        /// 4.
        /// </summary>
        public float[] waterLevelOffsets = new float[4];

        public QuestProgressEvaluator skipToOppositeStartState;

        public QuestProgressEvaluator skipToExplodedSurfaceState;

        /// <summary>
        /// applySolidLiquidFactor switches this collider's gameMaterial between iceGameMaterial and
        /// waterGameMaterial.
        /// </summary>
        [Header("internal")]
        [SerializeField]
        private CarpetCollider collider;

        /// <summary>
        /// Each surface gets waterToIceCursor = 1 - solidLiquidFactor. In Start, the first
        /// surface's first carpet node also places collisionPlane.
        /// </summary>
        [SerializeField]
        private CarpetWaterSurface[] carpetWaterSurfaces;

        /// <summary>
        /// Moved to transform.position plus the current level offset. Rain trees also get it as the
        /// collision plane when collisionPlane is unset.
        /// </summary>
        [SerializeField]
        private Transform waterLevelRoot;

        /// <summary>
        /// Optional. It is placed once in Start and does not follow later level changes.
        /// </summary>
        [SerializeField]
        private Transform collisionPlane;

        [SerializeField]
        [Asset]
        private GameMaterial iceGameMaterial;

        [SerializeField]
        [Asset]
        private GameMaterial waterGameMaterial;

        /// <summary>
        /// Backing field of solidLiquidFactor. 0 stands for the ice state and 1 for the liquid
        /// state, as chosen from the season in initSolidLiquidFactor.
        /// </summary>
        private float solidLiquidLerpValue;

        /// <summary>
        /// Ease-in-out from (0,0) to (1,1), built in initState. It reshapes the linear t so that a
        /// level change starts and stops slowly.
        /// </summary>
        private AnimationCurve curve;

        /// <summary>
        /// Linear progress of the current level change. Its last increment can take it slightly
        /// past 1.
        /// </summary>
        private float t;
        /// <summary>
        /// Set once in initState from duration[initialState]; every later level change uses this
        /// one speed. With a duration of 3, each frame adds deltaTime/3, so a change takes about 3
        /// seconds.
        /// </summary>
        private float oneOverDuration;

        /// <summary>
        /// Starts as startLevelIndex in Awake and is replaced by the archived level in initState
        /// when one exists.
        /// </summary>
        private int initialState;
        private Coroutine transitionCoroutine;

        //--- Send message on Level Change ------------------------------------
        private readonly List<GameObject> sendMessageObjects =
            new List<GameObject>();

        /// <summary>
        /// Registered objects get a WaterbodyLevelChangedEvent only when a rain-tree level change
        /// completes in updateState. forceHeight and cutscene changes send nothing.
        /// </summary>
        public void registerLevelChangedEvent(GameObject _gameObject)
        {
            sendMessageObjects.addOnce(_gameObject);
        }

        public void unregisterLevelChangedEvent(GameObject _gameObject)
        {
            sendMessageObjects.Remove(_gameObject);
        }

        /// <summary>
        /// levelMax is the highest index. For nbState 4 and a rise from 1 to 2, the event carries
        /// levelPrev 1, levelNew 2 and levelMax 3, and all receivers share one event instance.
        /// </summary>
        private void sendLevelChangedMessage()
        {
            if (sendMessageObjects.isNullOrEmpty())
                return;

            var e = new WaterbodyLevelChangedEvent();
            e.sender = this;
            e.levelMax = nbState - 1;
            e.levelNew = stateInd;
            e.levelPrev = prevState;

            foreach (var go in sendMessageObjects)
            {
                GameObjectExtensionsEvent.sendEvent(go, e);
            }
        }

        //--- Solid Liquid Component ------------------------------------------
        private float solidLiquidFactor
        {
            get
            {
                return solidLiquidLerpValue;
            }

            // Each assignment reapplies the material and surface cursors, so every per-frame write
            // from the coroutine reaches the surfaces on that same frame.
            set
            {
                solidLiquidLerpValue = value;
                applySolidLiquidFactor();
            }
        }

        //--- Waterbody Level Archive Component -------------------------------
        private readonly Archive archive = new Archive();

        /// <summary>
        /// Stores one int: the level index passed to writeArchive.
        /// </summary>
        private class Archive : PersistentArchive<int>
        {
        }

        BaseArchive IArchiveClient.archive
        {
            get
            {
                return archive;
            }
        }

        /// <summary>
        /// Called wherever stateInd changes: addWater, removeWater, forceHeight, the end of a move,
        /// and every cutscene cursor change.
        /// </summary>
        private void writeArchive(int _waterLevel)
        {
            archive.persistent = _waterLevel;
        }

        //--- Mono Behaviours -------------------------------------------------
        protected override void Awake()
        {
            dummy_Awake();

            // Copied here so that initState falls back to the inspector start level when the
            // archive holds nothing.
            initialState = startLevelIndex;
        }

        protected override void Start()
        {
            dummy_Start();

            // Converts the first carpet node to world space. This needs the first surface's carpet
            // to have at least one node.
            if (collisionPlane != null && !carpetWaterSurfaces.isNullOrEmpty())
            {
                var carpetWaterSurface = carpetWaterSurfaces[0];
                collisionPlane.position =
                    carpetWaterSurface.transform.TransformPoint(carpetWaterSurface.carpet.nodes[0].pos);
            }

            {
                initState();
            }
        }

        protected override void Update()
        {
            dummy_Update();
            updateState();
        }

        protected override void OnEnable()
        {
            dummy_OnEnable();
            registerCallback();
        }

        protected override void OnDisable()
        {
            dummy_OnDisable();
            unregisterCallback();
        }

        //--- Events ----------------------------------------------------------
        private void registerCallback()
        {
            Manager.seasons.register((ISeasonTransitionStartListener)this);
        }

        private void unregisterCallback()
        {
            Manager.seasons.unregister((ISeasonTransitionStartListener)this);
        }

        //--- Internals -------------------------------------------------------
        private enum State
        {
            Idle,
            UpdatingLevel,
        }

        //--- State Manager ---------------------------------------------------
        private void initState()
        {
            // Sets ice or liquid from the current season without a transition, before the level is
            // placed.
            initSolidLiquidFactor();

            // A saved level overrides startLevelIndex. Because addWater and removeWater archive
            // the target at once, a reload restores the level the water was heading to.
            if (archive.hasPersistent)
            {
                initialState = archive.persistent;
            }

            curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
            // The speed comes only from the start level's duration entry, so duration needs an
            // entry at that index.
            oneOverDuration = 1f / duration[initialState];

            forceHeight(initialState);

            // forceHeight left t at 1. Resetting it to 0 while Idle makes the rain-tree checks
            // rely on stateInd alone until a move starts.
            t = 0;
            state = State.Idle;
        }

        /// <summary>
        /// Jumps straight to _index: applyCursor(1) puts the root exactly at
        /// waterLevelOffsets[_index], whatever prevState holds, and no listener is messaged.
        /// </summary>
        private void forceHeight(int _index)
        {
            prevState = stateInd;
            stateInd = _index;

            t = 1.0f;
            applyCursor(t);
            writeArchive(stateInd);
        }

        //---------------------------------------------------------------------
        private void updateState()
        {
            if (state == State.UpdatingLevel)
            {
                // Example: with duration 3 at 60 fps, deltaT is 1/180, so one level step takes
                // about 180 frames.
                var deltaT = Time.deltaTime * oneOverDuration;
                t += deltaT;

                // The eased value moves the water, not the raw t, so the motion starts and ends
                // slowly.
                var lerpT = curve.Evaluate(t);
                applyCursor(lerpT);

                // Completion is tested on the raw t. The write below repeats the target that
                // addWater or removeWater already archived.
                if (t >= 1)
                {
                    state = State.Idle;
                    writeArchive(stateInd);
                    sendLevelChangedMessage();
                }
            }
        }

        /// <summary>
        /// Lerps between the offsets of prevState and stateInd. With offsets {0, 1, 2, 3}, prev 1,
        /// target 2 and _t 0.5, the root sits 1.5 above this transform; only the vertical component
        /// changes.
        /// </summary>
        private void applyCursor(float _t)
        {
            var currentOffset = Mathf.Lerp(waterLevelOffsets[prevState],
                                                            waterLevelOffsets[stateInd],
                                                            _t);
            waterLevelRoot.transform.position = transform.position +
                                    new Vector3(0f, currentOffset, 0f);
        }

        //--- Callbacks -------------------------------------------------------
        void ISeasonTransitionStartListener.onSeasonTransitionStart(Season _from, Season _to)
        {
            // Entering winter freezes and leaving winter thaws, both over the manager's transition
            // time. A change between two non-winter seasons does nothing.
            if (_to.isWinter())
                toSolidState(Manager.seasons.transitionTime);
            else if (_from.isWinter())
                toLiquidState(Manager.seasons.transitionTime);
        }

        //--- Solid Liquid Component ------------------------------------------
        private void stopCoroutine()
        {
            // Stopping a running transition leaves transitioning true, but the coroutine that
            // replaces it sets transitioning again right away.
            if (transitionCoroutine == null)
                return;

            StopCoroutine(transitionCoroutine);
        }

        private void initSolidLiquidFactor()
        {
            // 0 in winter and 1 otherwise. Setting it through the property applies the material
            // and the surface cursors at once.
            solidLiquidFactor = Manager.seasons.season.isWinter() ? 0 : 1;
        }

        /// <summary>
        /// True while solidLiquidFactorTransition runs. It holds the collider material fixed until
        /// the last frame, where it is cleared just before the final value is written.
        /// </summary>
        private bool transitioning = false;

        private void applySolidLiquidFactor()
        {
            var similarToSolid = solidLiquidFactor.approx(0.0f);
            var similarToLiquid = solidLiquidFactor.approx(1.0f);

            // The material changes only at the two ends. During a season transition the collider
            // keeps its old material and switches on the final frame.
            if (similarToSolid || similarToLiquid)
            {
                //binary switch half way through lerp to avoid shore transition issue
                if (!transitioning)
                {
                    collider.gameMaterial = similarToSolid ? iceGameMaterial : waterGameMaterial;
                }
            }

            // we need retriggers for level changes in winter, because world is still liquid
            // i.e. reset surface even if we are currently in that state
            {
                if (!carpetWaterSurfaces.isNullOrEmpty())
                {
                    for (int i = 0; i < carpetWaterSurfaces.Length; i++)
                    {
                        CarpetWaterSurface surface = carpetWaterSurfaces[i];
                        // The surfaces take the inverse, so factor 0 (ice material) gives cursor
                        // 1. This runs on every assignment, even when the value has not changed.
                        surface.waterToIceCursor = 1 - solidLiquidFactor;
                    }
                }
            }
        }

        private void toLiquidState(float _time)
        {
            stopCoroutine();
            transitionCoroutine = StartCoroutine(solidLiquidFactorTransition(0, 1, _time));
        }

        private void toSolidState(float _time)
        {
            stopCoroutine();
            transitionCoroutine = StartCoroutine(solidLiquidFactorTransition(1, 0, _time));
        }

        /// <summary>
        /// Linear from _from to _to over _time seconds. For example, with _time 2, after 0.5 s it
        /// writes Lerp(_from, _to, 0.25). The first step runs in the frame the coroutine starts,
        /// and the last step writes exactly _to.
        /// </summary>
        private IEnumerator solidLiquidFactorTransition(float _from, float _to, float _time)
        {
            var timeLeft = _time;
            var done = false;
            transitioning = true;
            while (!done)
            {
                timeLeft -= Time.deltaTime;
                if (timeLeft < 0)
                {
                    timeLeft = 0;
                    done = true;
                    transitioning = false;
                }

                solidLiquidFactor = Mathf.Lerp(_from, _to, (1 - (timeLeft / _time)));

                // Yields only while unfinished, so the final value and the cleanup happen on the
                // same frame.
                if (!done)
                    yield return null;
            }

            // Cleared so that a later stopCoroutine call finds nothing to stop.
            transitionCoroutine = null;
        }

        // Event Handlers
        void IEventListener<StickingShapeEvent>.onEvent(StickingShapeEvent _data)
        {
        }

        //--- IRainTreeListener -----------------------------------------------
        bool IRainTreeTarget.canAddWater
        {
            get
            {
                // When idle, this allows a rise below the top level. During a move it also
                // requires raw t under 0.9 and compares against the target level; with nbState 4,
                // target 2 and t 0.5, it returns true.
                if (state == State.Idle)
                    return stateInd < nbState - 1;
                else
                    return t < .9f && stateInd < nbState - 1;
            }
        }

        bool IRainTreeTarget.canRemoveWater
        {
            get
            {
                // Mirror of canAddWater for the bottom level 0.
                if (state == State.Idle)
                    return stateInd > 0;
                else
                    return t < .9f && stateInd > 0;
            }
        }

        /// <summary>
        /// Starts a one-level rise from the current target. The target is archived at once, and
        /// updateState animates the move; there is no bounds check here, so callers must check
        /// canAddWater first.
        /// </summary>
        void IRainTreeTarget.addWater()
        {
            state = State.UpdatingLevel;
            prevState = stateInd;
            stateInd++;
            t = 0f;
            writeArchive(stateInd);
        }

        /// <summary>
        /// Starts a one-level fall, archived at once. Callers must check canRemoveWater first,
        /// because stateInd is not clamped here.
        /// </summary>
        void IRainTreeTarget.removeWater()
        {
            state = State.UpdatingLevel;
            prevState = stateInd;
            stateInd--;
            t = 0f;
            writeArchive(stateInd);
        }

        bool IRainTreeTarget.hasMultiLevel
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the inspector value, not the archived level.
        /// </summary>
        int IRainTreeTarget.startingLevel
        {
            get
            {
                return startLevelIndex;
            }
        }

        bool IRainTreeTarget.levelChangeInProgress()
        {
            return state == State.UpdatingLevel;
        }

        //--- cutscene implementation -----------------------------------------
        private float cutsceneLevelCursor;
        /// <summary>
        /// The value before the last cursor change. The sign of the change decides which
        /// neighbouring integer level is the source.
        /// </summary>
        private float prevCutsceneLevelCursor;

        public float cutscene_levelCursor
        {
            get
            {
                return cutsceneLevelCursor;
            }

            set
            {
                prevCutsceneLevelCursor = cutsceneLevelCursor;

                // The cursor is a fractional level in 0..nbState-1.
                cutsceneLevelCursor = Mathf.Clamp(value, 0, nbState - 1);
                applyCutsceneCursor(cutsceneLevelCursor);
            }
        }

        /// <summary>
        /// Writes the field directly, skipping the setter. The next setter call copies _index into
        /// prevCutsceneLevelCursor, so direction is then measured from this level.
        /// </summary>
        public void cutscene_setState(int _index)
        {
            cutsceneLevelCursor = _index;
            forceHeight(_index);
        }

        private void applyCutsceneCursor(float _t)
        {
            // Rising uses floor as source and ceil as target; falling uses the reverse. Cursor 1.3
            // after 1.0 gives prev 1, target 2 and weight 0.3; cursor 1.3 after 1.6 gives prev 2,
            // target 1 and weight 0.7. Mathf.Sign(0) is 1, so no change counts as rising.
            var delta = _t - prevCutsceneLevelCursor;
            prevState = Mathf.Sign(delta) > 0 ? Mathf.FloorToInt(_t) : Mathf.CeilToInt(_t);
            stateInd = Mathf.Sign(delta) > 0 ? Mathf.CeilToInt(_t) : Mathf.FloorToInt(_t);

            var currentOffset = Mathf.Lerp(waterLevelOffsets[prevState],
                                                            waterLevelOffsets[stateInd],
                                                            Mathf.Abs(_t - prevState));
            waterLevelRoot.transform.position = transform.position +
                                    new Vector3(0f, currentOffset, 0f);

            // The rounded target is archived, so a reload mid-cutscene restores the integer level
            // the cursor was heading toward.
            writeArchive(stateInd);
        }

        Transform IRainTreeTarget.collisionPlane
        {
            get
            {
                // return center level if nothing else is set
                if (collisionPlane == null)
                    return waterLevelRoot;
                return collisionPlane;
            }
        }

        /// <summary>
        /// During a move this reports the target level, not the level being left.
        /// </summary>
        int IRainTreeTarget.currentLevel
        {
            get
            {
                return stateInd;
            }
        }
    }
}
