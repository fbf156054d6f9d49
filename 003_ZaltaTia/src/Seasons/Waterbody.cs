/*
 * Moves a water body's level between a low and a high offset, turns its surface between water and
 * ice, and can replace it with an explosion. Rain-tree calls set the private state to Increasing
 * or Decreasing. Update then advances a cursor t through an ease-in-out curve until the level
 * settles at Low or High, and applyCursor turns that cursor into a vertical offset of
 * waterLevelRoot. Season changes into or out of winter run a coroutine that lerps
 * solidLiquidFactor, which drives the surfaces' ice cursor and, at its ends, the collider's
 * material. Each state change is saved as its end state, and Awake reads that save and the quest
 * evaluators to choose the level that Start then applies instantly.
 */
using System;
using System.Collections;
using ZaltaTia;
using Swing.Geometry;
using Tellelia.Geometry;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZaltaTia.Seasons
{
  public abstract class Waterbody : BaseMonoBehaviour, IEventListener<StickingShapeEvent>, IRainTreeTarget, IArchiveClient, ISeasonTransitionStartListener
  {
    public enum StartState
    {
      Low,
      High
    }

    private enum State
    {
      Invalid = 0,
      Low,
      Increasing,
      Decreasing,
      High,
      Exploding,
      Exploded
    }

    /// <summary>
    /// Persists one State per instance; writeArchive stores only end states, so a reload never
    /// resumes mid-movement.
    /// </summary>
    private class Archive : PersistentArchive<State>
    {
    }
    
    [Tooltip("Time in second to reach low or high level")]
    public float duration = 3f;
    /// <summary>
    /// x is the water root's vertical offset from this transform at cursor 0 (low), and y is the
    /// offset at cursor 1 (high).
    /// </summary>
    public Vector2 minMaxWaterLevelOffset;
    public StartState startState;
    public QuestProgressEvaluator skipToOppositeStartState;
    public QuestProgressEvaluator skipToExplodedSurfaceState;

    [SerializeField]
    [HeaderAttribute("internal")]
    private CarpetCollider collider = null;
    [SerializeField]
    private CarpetWaterSurface[] carpetWaterSurfaces = null;
    [SerializeField]
    private Transform waterLevelRoot = null;
    [SerializeField]
    private Transform collisionPlane = null;

    [SerializeField]
    [Asset]
    private GameMaterial iceGameMaterial;
    [SerializeField]
    [Asset]
    private GameMaterial waterGameMaterial;

    private readonly Archive archive = new Archive();

    /// <summary>
    /// 0 means fully ice and 1 means fully water; it is written through solidLiquidFactor so that
    /// each write also updates the surfaces and the collider.
    /// </summary>
    private float solidLiquidLerpValue;

    private AnimationCurve curve;
    /// <summary>
    /// Level cursor advanced by updateState: 0 is low and 1 is high, and the curve maps it to the
    /// cursor that is applied.
    /// </summary>
    private float t;
    private float oneOverDuration;

    private State state = State.Invalid;
    private StartState initialState;

    private Coroutine transitionCoroutine;
    /// <summary>
    /// Set while a freeze or thaw coroutine runs, and holds the collider material until the
    /// coroutine's last step.
    /// </summary>
    private bool transitioning;

    BaseArchive IArchiveClient.archive
    {
      get { return archive; }
    }

    /// <summary>
    /// Saves where a state ends up: Decreasing is saved as Low, Increasing as High and Exploding as
    /// Exploded.
    /// </summary>
    private void writeArchive(State _state)
    {
      switch (_state)
      {
        case State.Low:
        case State.Decreasing:
          archive.persistent = State.Low;
          break;
        case State.Increasing:
        case State.High:
          archive.persistent = State.High;
          break;
        case State.Exploding:
        case State.Exploded:
          archive.persistent = State.Exploded;
          break;
        default:
          archive.persistent = _state;
          break;
      }
    }
    
    private float solidLiquidFactor
    {
      get { return solidLiquidLerpValue; }
      set
      {
        solidLiquidLerpValue = value;
        applySolidLiquidFactor();
      }
    }
    
    /// <summary>
    /// Returns early on the same state, so forcing Low while already Low does not reapply the
    /// cursor. With _instant, Low and High snap t and the water root at once. Exploded either
    /// deactivates the object or starts the explosion at explosionTriggerPoint, which must be set
    /// first.
    /// </summary>
    private void goToState(State _state, bool _instant = false)
    {
      if (state == _state)
      {
        return;
      }

      state = _state;

      writeArchive(state);

      switch (state)
      {
        case State.Exploded:
          if (_instant)
          {
            gameObject.SetActive(false);
          }
          else
          {
            explosionSequence.startExplosion(explosionTriggerPoint);
          }

          break;
        case State.Low:
          if (_instant)
          {
            t = 0f;
            applyCursor(0f);
          }

          break;
        case State.High:
          if (_instant)
          {
            t = 1f;
            applyCursor(1f);
          }

          break;
      }
    }

    /// <summary>
    /// Chooses initialState in priority order: an exploded save or quest flag, then the
    /// opposite-state quest flag, then the archived level, then startState. The instant Exploded
    /// path deactivates the object, so Unity does not run Start while it stays inactive.
    /// </summary>
    protected override void Awake()
    {
      base.Awake();

      initialState = startState;

      // skip to exploded state?
      if (skipToExplodedSurfaceState.matchesCurrentSaveStrict ||
          (archive.hasPersistent && archive.persistent == State.Exploded))
      {
        goToState(State.Exploded, true);
        return;
      }

      initialState = startState;

      // Returns before the archive is read, so this quest flag overrides a saved level.
      if (skipToOppositeStartState.matchesCurrentSaveStrict)
      {
        initialState = startState == StartState.High ? StartState.Low : StartState.High;
        return;
      }

      // regular setup with level reload restore
      if (archive.hasPersistent)
      {
        // Any saved value other than High, Low included, restores as Low.
        initialState = (archive.persistent == State.High ? StartState.High : StartState.Low);
      }
    }

    protected override void Start()
    {
      base.Start();

      // get the collision plane above the main carpet
      if (collisionPlane && !carpetWaterSurfaces.isNullOrEmpty())
      {
        var carpetWaterSurface = carpetWaterSurfaces[0];

        collisionPlane.position =
          carpetWaterSurface.transform.TransformPoint(carpetWaterSurface.carpet.nodes[0].pos);
      }

      initState();
    }

    protected override void Update()
    {
      base.Update();

      updateState();
    }

    protected override void OnEnable()
    {
      base.OnEnable();

      registerCallback();
    }

    protected override void OnDisable()
    {
      base.OnDisable();

      unregisterCallback();
    }

    private void registerCallback()
    {
      Manager.seasons.register(this);
    }

    private void unregisterCallback()
    {
      Manager.seasons.unregister(this);
    }

    /// <summary>
    /// Sets ice or water from the current season, builds the curve and the divisor, then snaps the
    /// level. The state starts as Invalid, so this first forced goToState is not skipped.
    /// </summary>
    private void initState()
    {
      initSolidLiquidFactor();

      curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

      // Example: duration 3 gives about 0.333, so t goes from 0 to 1 over three seconds of frames.
      oneOverDuration = 1f / duration;

      switch (initialState)
      {
        case StartState.High:
          forceHigh();
          break;
        default:
          forceLow();
          break;
      }
    }

    private void forceLow()
    {
      goToState(State.Low, true);
    }

    private void forceHigh()
    {
      goToState(State.High, true);
    }

    /// <summary>
    /// Invalid reaches the default case and throws, so a state must be set by Start before this
    /// runs.
    /// </summary>
    private void updateState()
    {
      if (!Application.isPlaying)
      {
        return;
      }

      switch (state)
      {
        case State.Increasing:
        case State.Decreasing:
          float dt = Time.deltaTime;
          // Example: with oneOverDuration 0.333 and a 0.03 s frame, t rises by 0.01 while
          // Increasing or falls by 0.01 while Decreasing.
          float inc = (state == State.Increasing ? dt : -dt) * oneOverDuration;
          t += inc;
          float eValue = curve.Evaluate(t);

          // When the curve reaches an end, the state is forced to Low or High, which also snaps t
          // to exactly 0 or 1.
          if (eValue <= 0f)
          {
            forceLow();
          }
          else if (eValue >= 1f)
          {
            forceHigh();
          }
          else
          {
            applyCursor(eValue);
          }

          break;
        case State.Low:
        case State.High:
        case State.Exploding:
        case State.Exploded:
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void applyCursor(float _t)
    {
      // Example: offsets (-1, 2) and cursor 0.5 give an offset of 0.5, so the water root sits half
      // a unit above this transform.
      float offset = Mathf.Lerp(minMaxWaterLevelOffset.x, minMaxWaterLevelOffset.y, _t);
      waterLevelRoot.transform.position = transform.position + new Vector3(0f, offset, 0f);
    }

    /// <summary>
    /// Only a change into winter freezes and only a change out of winter thaws; other season pairs
    /// leave the surface alone.
    /// </summary>
    void ISeasonTransitionStartListener.onSeasonTransitionStart(Season _from, Season _to)
    {
      if (_to.isWinter())
      {
        toSolidState(Manager.seasons.transitionTime);
      }
      else if (_from.isWinter())
      {
        toLiquidState(Manager.seasons.transitionTime);
      }
    }

    private void stopCoroutine()
    {
      if (transitionCoroutine == null)
      {
        return;
      }

      StopCoroutine(transitionCoroutine);
    }

    private void initSolidLiquidFactor()
    {
      solidLiquidFactor = (Manager.seasons.season.isWinter() ? 0f : 1f);
    }

    private void applySolidLiquidFactor()
    {
      // With a 1e-6 tolerance, the collider switches to ice at 0 and to water at 1, but only while
      // no transition runs; between the ends it keeps its previous material.
      bool toIceDone = solidLiquidFactor.approx(0f, 1e-6f);
      bool toWaterDone = solidLiquidFactor.approx(1f, 1e-6f);

      if (!transitioning && (toIceDone || toWaterDone))
      {
        collider.gameMaterial = toIceDone ? iceGameMaterial : waterGameMaterial;
      }

      if (!carpetWaterSurfaces.isNullOrEmpty())
      {
        for (var iSurface = 0; iSurface < carpetWaterSurfaces.Length; iSurface++)
        {
          var carpetWaterSurface = carpetWaterSurfaces[iSurface];
          // Surfaces take the inverse: factor 1 (water) gives cursor 0, and factor 0 (ice) gives
          // cursor 1.
          carpetWaterSurface.waterToIceCursor = 1f - solidLiquidFactor;
        }
      }
    }

    private void toLiquidState(float _time)
    {
      stopCoroutine();
      transitionCoroutine = StartCoroutine(solidLiquidFactorTransition(0f, 1f, _time));
    }

    private void toSolidState(float _time)
    {
      stopCoroutine();
      transitionCoroutine = StartCoroutine(solidLiquidFactorTransition(1f, 0f, _time));
    }

    /// <summary>
    /// Lerps by the fraction of time elapsed. Example: _time 2 with 0.5 s frames gives 0.25, 0.5,
    /// 0.75, then exactly _to while transitioning is still set. One more frame drops timeLeft below
    /// 0, clamps it, clears transitioning and writes _to again, which lets the collider material
    /// switch.
    /// </summary>
    private IEnumerator solidLiquidFactorTransition(float _from, float _to, float _time)
    {
      float timeLeft = _time;
      bool done = false;

      transitioning = true;

      while (!done)
      {
        timeLeft -= Time.deltaTime;

        if (timeLeft < 0f)
        {
          timeLeft = 0f;
          done = true;
          transitioning = false;
        }

        solidLiquidFactor = Mathf.Lerp(_from, _to, 1f - (timeLeft / _time));

        if (!done)
        {
          yield return null;
        }
      }

      transitionCoroutine = null;
    }

    /// <summary>
    /// Reacts only to a Hit, and only once: bodies that are exploding or exploded ignore further
    /// hits, and without an explosionSequence nothing happens. The sender's position is stored
    /// before goToState because the non-instant Exploded branch reads it.
    /// </summary>
    void IEventListener<StickingShapeEvent>.onEvent(StickingShapeEvent _data)
    {
      if (_data.state != StickingShapeEvent.State.Hit)
      {
        return;
      }

      if (state == State.Exploding || state == State.Exploded)
      {
        return;
      }

      if (explosionSequence)
      {
        explosionTriggerPoint = _data.sender.transform.position;
        goToState(State.Exploded);
      }
    }

    /// <summary>
    /// Adding is refused at High and removing at Low, so a level that is moving can be reversed
    /// midway from its current t.
    /// </summary>
    bool IRainTreeTarget.canAddWater
    {
      get { return state != State.High && state != State.Exploding && state != State.Exploded; }
    }

    bool IRainTreeTarget.canRemoveWater
    {
      get { return state != State.Low && state != State.Exploding && state != State.Exploded; }
    }

    void IRainTreeTarget.addWater()
    {
      goToState(State.Increasing);
    }

    void IRainTreeTarget.removeWater()
    {
      goToState(State.Decreasing);
    }

    bool IRainTreeTarget.hasMultiLevel
    {
      get { return false; }
    }

    int IRainTreeTarget.startingLevel
    {
      // Reports the configured startState, not the initialState chosen from the save or the quest
      // flags.
      get { return startState == StartState.High ? 1 : 0; }
    }

    Transform IRainTreeTarget.collisionPlane
    {
      get { return !collisionPlane ? waterLevelRoot : collisionPlane; }
    }

    bool IRainTreeTarget.levelChangeInProgress()
    {
      return state == State.Decreasing || state == State.Increasing;
    }

    int IRainTreeTarget.currentLevel
    {
      // Only a settled High counts as level 1; Increasing still reports 0.
      get { return state == State.High ? 1 : 0; }
    }

    private float cutsceneLevelCursor = 0f;

    /// <summary>
    /// Lets a cutscene place the level directly, clamped to 0..1, without changing state or t.
    /// </summary>
    public float cutscene_levelCursor
    {
      get { return cutsceneLevelCursor; }
      set
      {
        cutsceneLevelCursor = Mathf.Clamp01(value);
        applyCursor(cutsceneLevelCursor);
      }
    }

    /// <summary>
    /// Calls applyCursor explicitly, because forceLow does nothing when the state is already Low.
    /// </summary>
    public void cutscene_setStateLow()
    {
      cutsceneLevelCursor = 0f;
      forceLow();
      applyCursor(cutsceneLevelCursor);
    }

    public void cutscene_setStateHigh()
    {
      cutsceneLevelCursor = 1f;
      forceHigh();
      applyCursor(cutsceneLevelCursor);
    }
    
    public WaterBodyExplodeSequence explosionSequence;
    
    private Vector3 explosionTriggerPoint;
  }
}
