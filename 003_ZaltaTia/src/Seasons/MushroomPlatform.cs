/*
 * Runs a season-bound mushroom platform through two saved state machines: growth (Spore, Bud,
 * Grown) and open or closed. Start restores both from the archive without transitions. Update then
 * advances growth each frame and, when GPE activation is off, opens or closes the cap to match the
 * current season; with activation on, the activator's query and activation callbacks do that
 * instead. Every state change is written back to the archive and shown through Animator triggers
 * or direct state plays, the carpet collider and feedback. Branch ribbon events and stick events
 * feed in: the ribbon finishing opening lets a bud grow, and landing on an open cap plays a
 * bounce.
 */
using System;
using UnityEngine;
using Boomlagoon.Json;
using Swing.Animation;
using Swing.Geometry;
using Swing.PatchAnimation;


namespace ZaltaTia.Seasons
{
  public abstract class MushroomPlatform :
    BaseMonoBehaviour,
    IActivableGpe,
    IEventListener<FogBlockEvent>,
    IStickEventListener,
    IArchiveClient
  {
    #region types

    /// <summary>
    /// Saved snapshot of the platform; it converts to and from JsonValue implicitly so the archive
    /// can store it as JSON.
    /// </summary>
    public struct ArchiveData
    {
      public static implicit operator ArchiveData(JsonValue value)
      {
        var data = new ArchiveData();
        data.fromJson(value.Object);
        return data;
      }

      public static implicit operator JsonValue(ArchiveData value)
      {
        return new JsonValue(value.toJson());
      }

      /// <summary>
      /// Enums are boxed as Enum for the JSON writer and read back through an int cast in fromJson;
      /// the "__type" entry tags the object.
      /// </summary>
      public JsonObject toJson()
      {
        return new JsonObject()
        {
          { "__type", "MushroomPlatform_ArchiveData" },
          { "growState", (Enum)growState },
          { "openState", (Enum)openState },
          { "open", open },
        };
      }

      /// <summary>
      /// Absent keys leave their field untouched, so a fresh struct keeps GrowState.Invalid, Close
      /// and false.
      /// </summary>
      public void fromJson( JsonObject _json )
      {
        JsonValue v;
        if (_json.TryGetValue( "growState", out v ))
          growState = (GrowState)(int)v;
        if (_json.TryGetValue( "openState", out v ))
          openState = (OpenState)(int)v;
        if (_json.TryGetValue( "open", out v ))
          open = (bool)v;
      }

      public GrowState growState;
      public OpenState openState;
      public bool open;
    }

    public enum GrowState
    {
      /// <summary>
      /// Invalid is the zero default and means nothing chosen yet; Start treats it as no saved
      /// growth, and updateGrowState throws on it.
      /// </summary>
      Invalid = 0,
      /// <summary>
      /// The numeric order matters, because updateCollider tests growState &gt;= Bud.
      /// </summary>
      Spore = 1,
      Bud = 2,
      Grown = 3,
    }

    public enum OpenState
    {
      Close,
      Open,
    }

    public enum OpenCloseBehavior
    {
      Default,
      AlwaysStartOpened,
    }

    private class Archive : PersistentArchive<ArchiveData>
    {
    }

    /// <summary>
    /// Animator state hashes that are played directly for instant or restarted poses; the "no
    /// spore" variants are used when a crawler spawner cannot currently spawn an egg.
    /// </summary>
    private static class States
    {
      public static readonly int budOpenIdleHash = Animator.StringToHash( "bud open idle" );
      public static readonly int budCloseIdleHash = Animator.StringToHash( "bud close idle" );
      public static readonly int budOpenBounceHash = Animator.StringToHash( "bud open bounce" );
      public static readonly int grownOpenIdleHash = Animator.StringToHash( "grown open idle" );
      public static readonly int grownCloseIdleHash = Animator.StringToHash( "grown close idle" );
      public static readonly int budGrownOpenBounceHash = Animator.StringToHash( "grown open bounce" );
      public static readonly int grownOpenIdleNoSporeHash = Animator.StringToHash( "grown open idle no spore" );
      public static readonly int grownCloseIdleNoSporeHash = Animator.StringToHash( "grown close idle no spore" );
      public static readonly int budGrownOpenBounceNoSporeHash = Animator.StringToHash( "grown open bounce no spore" );
    }

    /// <summary>
    /// Triggers on the bulb's own Animator, set from onBranchStateChanged.
    /// </summary>
    private static class BulbTrigger
    {
      public static readonly int growTrigger = Animator.StringToHash( "grow" );
      public static readonly int idleTrigger = Animator.StringToHash( "idle" );
    }

    #endregion

    #region public

    public OpenCloseBehavior openCloseBehavior;
    public Season openSeason = Season.Autumn;
    /// <summary>
    /// When set, a stick Enter on an open cap triggers the branch ribbon to open.
    /// </summary>
    public bool growOnStickEvent = false;
    public MushroomBranch branch;
    public Animator animator;
    public FeedbackPlayer feedbackPlayer;
    public StickEventHandler stickEventHandler;
    public RibbonOpenClose openClose;
    public CarpetCollider collider;
    public MushroomCrawlerSpawner crawlerSpawner;
    public Puppet bulb;
    /// <summary>
    /// When true, opening follows the activator callbacks; when false, Update polls the season
    /// every frame.
    /// </summary>
    public bool useGpeActivation = true;

    #endregion

    #region private

    /// <summary>
    /// Spore turns to Bud once the parent branch ribbon's lengthCursor reaches this value: 0.95 or
    /// 1.0 grows it, 0.94 does not.
    /// </summary>
    private const float budCursorThreshold = 0.95f;

    private readonly Archive archive = new Archive();
    private Animator animatorBulb;
    private GrowState growState;
    private OpenState openState;
    /// <summary>
    /// Set when the branch ribbon reaches Open; the next updateGrowState then moves Bud to Grown.
    /// </summary>
    private bool triggerReceived;

    BaseArchive IArchiveClient.archive { get { return archive; } }

    /// <summary>
    /// Copies the live fields into the persistent data. It is called on every state change and
    /// after a stick-triggered ribbon, so the open flag follows openClose.isOpen.
    /// </summary>
    private void writeArchive()
    {
      archive.persistent.growState = growState;
      archive.persistent.openState = openState;
      if (openClose)
        archive.persistent.open = openClose.isOpen;
    }

    /// <summary>
    /// The bulb is shown only for a branch with no parent; returns false and changes nothing when
    /// either reference is missing.
    /// </summary>
    private bool updateBulbVisibility()
    {
      if (bulb && branch)
      {
        bulb.gameObject.SetActive( !branch.parent );
        return true;
      }
      return false;
    }

    /// <summary>
    /// Ignores a request for the current state. Instant jumps play the idle pose at once; otherwise
    /// an Animator trigger drives the transition and the collider is recomputed. Spore has no
    /// animation of its own.
    /// </summary>
    private void goToGrowState( GrowState _growState, bool _instant = false )
    {
      if (growState == _growState)
        return;

      growState = _growState;
      writeArchive();

      switch (growState)
      {
        case GrowState.Spore:
          break;

        case GrowState.Bud:
          if (_instant)
            animator.Play( openState == OpenState.Open? States.budOpenIdleHash : States.budCloseIdleHash );
          else
          {
            animator.SetTrigger( MushroomAnimator.Parameters.sporeToBudHash );
            updateOpenCloseTriggers();
            updateCollider();
          }
          break;

        case GrowState.Grown:
          if (_instant)
          {
            // With a spawner that cannot spawn an egg the no-spore idle is chosen; without a
            // spawner the normal idle is used.
            var budIdleOpen = crawlerSpawner && !crawlerSpawner.canSpawnEgg ? States.grownOpenIdleNoSporeHash : States.grownOpenIdleHash;
            var budIdleClose = crawlerSpawner && !crawlerSpawner.canSpawnEgg ? States.grownCloseIdleNoSporeHash : States.grownCloseIdleHash;
            animator.Play( openState == OpenState.Open? budIdleOpen : budIdleClose );
          }
          else
          {
            animator.SetTrigger( MushroomAnimator.Parameters.budToGrownHash );
            updateCollider();
          }
          break;

        default:
          break;
      }
    }

    /// <summary>
    /// Unlike goToGrowState this always applies and saves, even when the state is unchanged.
    /// Instant changes skip triggers, collider and feedback, so callers must update the collider
    /// themselves, as Start does at its end.
    /// </summary>
    private void goToOpenState( OpenState _openState, bool _instant = false )
    {
      openState = _openState;
      writeArchive();

      switch (openState)
      {
        case OpenState.Close:
          if (!_instant)
          {
            updateOpenCloseTriggers();
            updateCollider();
            feedbackPlayer.play( Feedback.bank.mushroom.close );
          }
          break;

        case OpenState.Open:
          if (!_instant)
          {
            updateOpenCloseTriggers();
            updateCollider();
            feedbackPlayer.play( Feedback.bank.mushroom.open );
          }
          break;
      }
    }

    /// <summary>
    /// Replays the idle pose for the current states so that a re-enabled object shows the right
    /// pose; before Start the field is still Invalid and nothing is played.
    /// </summary>
    protected override void OnEnable() 
    {
      base.OnEnable();
      if (stickEventHandler)
        stickEventHandler.register( this );
      if (bulb)
        animatorBulb = bulb.GetComponent<Animator>();

      switch (growState)
      {
        case GrowState.Spore:
          break;
        case GrowState.Bud:
          animator.Play( openState == OpenState.Open? States.budOpenIdleHash : States.budCloseIdleHash );
          break;
        case GrowState.Grown:
          animator.Play( openState == OpenState.Open? States.grownOpenIdleHash : States.grownCloseIdleHash );
          break;
        default:
          break;
      }
    }

    protected override void OnDisable()
    {
      base.OnDisable();
      if (stickEventHandler)
        stickEventHandler.unregister( this );
    }

    protected override void Start()
    {
      base.Start();

      // If the save says the ribbon was open, it is forced open and triggered before the states
      // are applied.
      if (openClose)
      {
        if (archive.hasPersistent && archive.persistent.open)
        {
          openClose.forceOpen();
          openClose.forceTriggered();
        }
      }

      // Local copy of the saved growth; it is Invalid when there is no save, which selects the
      // defaults below.
      var growState = archive.hasPersistent? archive.persistent.growState : GrowState.Invalid;

      // Open state is set before growth because the instant grow animations take their open or
      // closed pose from openState. Priority: AlwaysStartOpened, then the save, then the season
      // when GPE activation is off, else Close.
      if (openCloseBehavior == OpenCloseBehavior.AlwaysStartOpened)
        goToOpenState( OpenState.Open, true );
      else if (archive.hasPersistent)
        goToOpenState( archive.persistent.openState, true );
      else
        goToOpenState( useGpeActivation? OpenState.Close : (Manager.seasons.season == openSeason? OpenState.Open : OpenState.Close), true );

      // Default growth depends on the branch: a branch with a parent starts as Spore, a parentless
      // branch as Bud, and no branch as Grown. A saved value overrides each of these.
      if (branch) 
      {
        if (branch.parent)
          goToGrowState( growState != GrowState.Invalid? growState : GrowState.Spore, true );
        else
          goToGrowState( growState != GrowState.Invalid? growState : GrowState.Bud, true );

        if (openClose)
          openClose.onStateChanged += onBranchStateChanged;
      }
      else
        goToGrowState( growState != GrowState.Invalid? growState : GrowState.Grown, true );

      if (crawlerSpawner)
        crawlerSpawner.onCanSpawnEgg += onCanSpawnEgg;

      updateBulbVisibility();
      updateCollider();
    }

    /// <summary>
    /// Called when the spawner can spawn again; switches from the no-spore idle back to the normal
    /// one for the current open state.
    /// </summary>
    private void onCanSpawnEgg()
    {
      animator.Play( openState == OpenState.Open? States.grownOpenIdleHash : States.grownCloseIdleHash );
    }

    protected override void Update()
    {
      base.Update();

      updateGrowState();
      if (!useGpeActivation)
        updateOpenState( Manager.seasons.season );
    }

    /// <summary>
    /// Spore waits on the parent ribbon, Bud waits for triggerReceived, and Grown is final; Invalid
    /// lands in the default case and throws.
    /// </summary>
    private void updateGrowState()
    {
      switch (growState)
      {
        case GrowState.Spore:
          if (branch.parent.ribbon.lengthCursor >= budCursorThreshold)
            goToGrowState( GrowState.Bud );
          break;
        case GrowState.Bud:
          if (triggerReceived)
            goToGrowState( GrowState.Grown );
          break;
        default:
          throw new ArgumentOutOfRangeException();
        case GrowState.Grown:
          break;
      }
    }

    private void updateOpenState( Season _season )
    {
      switch (openState)
      {
        case OpenState.Close:
          if (_season == openSeason)
            goToOpenState( OpenState.Open );
          break;

        case OpenState.Open:
          if (_season != openSeason)
            goToOpenState( OpenState.Close );
          break;

        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Resets the opposite trigger so that one set earlier and still pending cannot fire after this
    /// change.
    /// </summary>
    private void updateOpenCloseTriggers()
    {
      if (openState == OpenState.Open)
      {
        animator.ResetTrigger( MushroomAnimator.Parameters.closeHash );
        animator.SetTrigger( MushroomAnimator.Parameters.openHash );
      }
      else
      {
        animator.ResetTrigger( MushroomAnimator.Parameters.openHash );
        animator.SetTrigger( MushroomAnimator.Parameters.closeHash );
      }
    }

    /// <summary>
    /// Solid only for Bud or Grown with the cap open; Spore with Open gives a disabled collider,
    /// and so does Bud with Close.
    /// </summary>
    private void updateCollider()
    {
      collider.enabled = growState >= GrowState.Bud && openState == OpenState.Open;
    }

    /// <summary>
    /// Opening pins users with a Start event and starts the grow feedback and the bulb grow. Open
    /// releases them, stops the feedback, idles the bulb and lets the bud grow. Other states are
    /// ignored.
    /// </summary>
    private void onBranchStateChanged( RibbonOpenClose.State _fromState, RibbonOpenClose.State _toState )
    {
      switch (_toState)
      {
        case RibbonOpenClose.State.Opening:
          collider.users.sendEvent( this, StuckOnPlatformEvent.State.Start );
          feedbackPlayer.play( Feedback.bank.mushroom.grow );
          if (animatorBulb)
            animatorBulb.SetTrigger( BulbTrigger.growTrigger );
          break;

        case RibbonOpenClose.State.Open:
          triggerReceived = true;
          collider.users.sendEvent( this, StuckOnPlatformEvent.State.Stop );
          feedbackPlayer.stop( Feedback.bank.mushroom.grow, false );
          if (animatorBulb)
            animatorBulb.SetTrigger( BulbTrigger.idleTrigger );
          break;
      }
    }

    #endregion

    #region IEventListener implementation

    /// <summary>
    /// Set from fog block events and read by queryActivation.
    /// </summary>
    bool isInFog { get; set; }
    void IEventListener<FogBlockEvent>.onEvent( FogBlockEvent _data )
    {
      isInFog = _data.inFog;
    }

    #endregion

    #region IActivableGpe implementation

    /// <summary>
    /// While in fog the platform is never activated. An open cap out of its season, or a closed cap
    /// in season, asks for a season activation; an open cap also switches its collider off at once
    /// when nobody is on it. Everything else is discarded.
    /// </summary>
    ActivableGpeQueryResult IActivableGpe.queryActivation()
    {
      if (isInFog)
        return ActivableGpeQueryResult.Discard;
      
      switch (openState)
      {
        case OpenState.Open:
          if (openSeason != Manager.seasons.season)
          {
            if (collider.users.isNullOrEmpty())
              collider.enabled = false;
            return ActivableGpeQueryResult.SeasonActivation;
          }
          break;

        case OpenState.Close:
          if (openSeason == Manager.seasons.season)
            return ActivableGpeQueryResult.SeasonActivation;
          break;
      }
      return ActivableGpeQueryResult.Discard;
    }

    /// <summary>
    /// Applies the activator's season rather than the global one, then reports completion
    /// synchronously.
    /// </summary>
    void IActivableGpe.onActivation( GpeActivator _activator, Action _activationDoneCallback )
    {
      updateOpenState( _activator.season );
      _activationDoneCallback();
    }

    bool IActivableGpe.shouldCancelActivation( GpeActivator _activator )
    {
      return false;
    }

    #endregion

    #region IStickEventListener implementation

    /// <summary>
    /// Ignored unless the cap is open. Bounces restart from normalized time 0 on layer 0 so that
    /// repeated landings replay them; a Spore does not bounce.
    /// </summary>
    void IStickEventListener.onEvent( StickEvent _event )
    {
      if (openState != OpenState.Open)
        return;

      if (openClose && growOnStickEvent && _event.state == StickEvent.State.Enter)
      {
        openClose.trigger();
        writeArchive();
      }

      switch (growState) 
      {
        case GrowState.Bud:
          if (crawlerSpawner)
          {
            // With a spawner, bud and grown share the grown bounce, chosen by egg availability,
            // and an egg detach is attempted.
            animator.Play( crawlerSpawner.canSpawnEgg? States.budGrownOpenBounceHash : States.budGrownOpenBounceNoSporeHash, 0, 0.0f );
            crawlerSpawner.tryDetachEgg();
          }
          else
            animator.Play( States.budOpenBounceHash, 0, 0.0f );
          break;

        case GrowState.Grown:
          if (crawlerSpawner)
          {
            animator.Play( crawlerSpawner.canSpawnEgg? States.budGrownOpenBounceHash : States.budGrownOpenBounceNoSporeHash, 0, 0.0f );
            crawlerSpawner.tryDetachEgg();
          }
          else
            animator.Play( States.budGrownOpenBounceHash, 0, 0.0f );
          break;
      }
    }

    #endregion
  }
}
