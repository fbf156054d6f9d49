/*
 * Controls a stele with two independent animated aspects, whether a guardian sits inside and
 * whether the stone is raised, plus the guardian spirit shown above it. tryInit sets both aspects
 * instantly from quest completion in the save and hides the spirit. It runs once, from Start or
 * from whichever cutscene hook comes first. After that, a trigger volume shows the spirit on enter
 * and schedules a randomly delayed hide on exit, which Update counts down. Public CS_ methods let
 * cutscenes change these states, mostly only in play mode.
 */
using UnityEngine;

using Swing;
using ZaltaTia;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
public abstract class SteleStone : BaseMonoBehaviour, IEventListener<TriggerData>
{
    enum BodyState
    {
        Invalid,

        Empty,
        GuardianInside,
    }
    enum MoveState
    {
        Invalid,

        Down,
        Up,
    }

    public BranchId branchId;

    [System.Serializable]
    public class AnimParam
    {
        public Animator animator;

        public void setTrigger(int _trigger) => animator.SetTrigger(_trigger);

        public static readonly int guardianInside    = Animator.StringToHash("guardian inside");
        public static readonly int empty             = Animator.StringToHash("empty");
        public static readonly int goUp              = Animator.StringToHash("go up");
        public static readonly int goDown            = Animator.StringToHash("go down");
        public static readonly int goUpInstant       = Animator.StringToHash("instant up");
        public static readonly int goDownInstant     = Animator.StringToHash("instant down");
    }
    [Header("internal")]
    [Flatten(false)]
    public AnimParam animParam;

    public Trigger trigger;
    public SpiritGuardian   spiritGuardian;
    public QuestProgressEvaluator allowShowSpiritOnTrigger;

    BodyState bodyState;
    MoveState moveState;
    /// <summary>
    /// Set by the first tryInit, so the states taken from the save are applied once and later calls
    /// do not override changes made by cutscenes.
    /// </summary>
    bool init;
    public FloatRange spiritGuardianDelayHide = new FloatRange(4, 6);
    /// <summary>
    /// Seconds left before the spirit is hidden; it is -1 while someone is inside, meaning no hide
    /// is pending.
    /// </summary>
    float delaySpiritHide;

    /// <summary>
    /// While true, trigger events are ignored, so the spirit cannot be shown.
    /// </summary>
    bool blockDisplay;

    #region Internal

    #region State Machine

    void goToBodyState(BodyState _state, bool _instant = false)
    {
        // Re-entering the current state fires no trigger; the initial Invalid value makes sure the
        // first call fires one.
        if (bodyState == _state) return;
        bodyState = _state;

        switch (_state)
        {
            case BodyState.GuardianInside: animParam.setTrigger(AnimParam.guardianInside); break;
            case BodyState.Empty:          animParam.setTrigger(AnimParam.empty); break;               
        }
    }
    void goToMoveState(MoveState _state, bool _instant = false)
    {
        if (moveState == _state) return;
        moveState = _state;

        switch (_state)
        {
            case MoveState.Up:   animParam.setTrigger(_instant ? AnimParam.goUpInstant : AnimParam.goUp); break;
            case MoveState.Down: animParam.setTrigger(_instant ? AnimParam.goDownInstant : AnimParam.goDown); break;
        }
    }

    #endregion

    protected override void Start()
    {
        base.Start();

        tryInit();
    }

    void tryInit()
    {
        if (init) return;
        init = true;

        var isActive = GameSave.current.isCompleted(Quest.BranchAltarActivated, branchId);
        goToBodyState(isActive ? BodyState.GuardianInside : BodyState.Empty, /*instant:*/true);

        var isSeasonRetrieved = GameSave.current.isCompleted(Quest.BranchSeason, branchId);
        var isActiveFinalState = GameSave.current.isCompleted(Quest.Part1Ritual, branchId); // final state where it delivered the guardian
        // Down if the season has not been retrieved, or if the final ritual is done but the altar
        // is not active; otherwise Up. For example, a retrieved season with the ritual not done
        // gives Up.
        MoveState mvtState = (!isSeasonRetrieved || (isActiveFinalState && !isActive)) ? MoveState.Down : MoveState.Up;
        goToMoveState(mvtState, /*instant:*/true);

        trigger.sendMessageRoot = gameObject;

        trigger.transform.positionZ(0);

        // The spirit object is enabled and then hidden instantly, so it starts in the Invisible
        // state.
        spiritGuardian.gameObject.SetActive(true);
        spiritGuardian.hide(/*instant:*/true);
    }

    protected override void Update()
    {
        base.Update();

        // Counts down only while the spirit is visible and a hide is pending; for example, an exit
        // that draws 5 hides the spirit about 5 s later.
        if (spiritGuardian.visible && delaySpiritHide > 0)
        {
            delaySpiritHide -= Time.deltaTime;
            if (delaySpiritHide < 0)
            {
                spiritGuardian.hide();
            }
        }
    }

    #region Events

    void IEventListener<TriggerData>.onEvent(TriggerData _event)
    {
        if (blockDisplay) return;
        // The spirit is shown only by a stele holding a guardian, and only when the quest
        // evaluator matches the current save.
        if (bodyState != BodyState.GuardianInside) return;

        if (!allowShowSpiritOnTrigger.matchesCurrentSaveStrict) return;

        switch (_event.state)
        {
            case TriggerData.State.Enter:
                spiritGuardian.show();
                // Cancels any hide scheduled by an earlier exit.
                delaySpiritHide = -1;
                break;

            case TriggerData.State.Exit:
                // Random delay within spiritGuardianDelayHide, which is 4 to 6 s by default.
                delaySpiritHide = spiritGuardianDelayHide.lerp(Random.value);
                break;
        }
    }

    #endregion
    #endregion

    #region Seasons

    /// <summary>
    /// Unlike the other cutscene hooks, this one also works outside play mode and skips tryInit.
    /// </summary>
    public void CS_setGuardianInside()
    {
        goToBodyState(BodyState.GuardianInside);
    }

    public void CS_goUp()
    {
        // Ignored in edit mode.
        if (!Application.isPlaying) return;

        goToMoveState(MoveState.Up);
    }

    public void CS_goDown()
    {
        if (!Application.isPlaying) return;

        goToMoveState(MoveState.Down);
    }
    public void blockSpiritDisplayBegin()
    {
        blockDisplay = true;
        // Hides at once any spirit already on screen.
        spiritGuardian.hide(/*instant:*/true);
    }
    public void blockSpiritDisplayEnd()
    {
        blockDisplay = false;
    }
    public void CS_displayGuardianSpiritInstant()
    {
        if (!Application.isPlaying) return;

        // Applies the saved states first, so a later Start does not reset what the cutscene sets.
        tryInit();

        spiritGuardian.show(/*instant:*/true);
    }

    public void CS_hideGuardianSpiritInstant()
    {
        if (!Application.isPlaying) return;

        tryInit();

        spiritGuardian.hide(/*instant:*/true);
    }

    public void CS_instantEmpty()
    {
        if (!Application.isPlaying) return;

        tryInit();

        goToBodyState(BodyState.Empty, /*instant:*/true);
    }

    public void CS_guardianInside()
    {
        if (!Application.isPlaying) return;

        tryInit();

        goToBodyState(BodyState.GuardianInside);
    }

    #endregion
}

} // namespace ZaltaTia.Seasons
