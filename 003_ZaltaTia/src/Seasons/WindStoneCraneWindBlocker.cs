/*
 * Moves a crane-like wind stone through three persisted stages as winds touch it: stuck, shaking
 * with one wind, and pushed up once a second wind arrives. A list tracks the winds in contact. The
 * first entry into each stage plays its cutscene in a coroutine, and later entries jump straight
 * to the state once that cutscene has finished. Every state change is written to the archive and
 * mirrored as a count of 0, 1 or 2 in the game save, and Start restores the archived state
 * instantly. Only the shaking stage falls back to stuck when all winds leave.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Swing.Geometry;
using ZaltaTia;

namespace ZaltaTia.Seasons
{

public abstract class WindStoneCraneWindBlocker : BaseMonoBehaviour, IWindBlocker, IArchiveClient
{
    [System.Serializable]
    public class AnimMoveParams
    {
        public Animator animator;
        
        public void setTrigger(int _trigger) => animator.SetTrigger(_trigger);

        public static readonly int stuckIdle   = Animator.StringToHash("stuck idle");
        public static readonly int moveUp      = Animator.StringToHash("move up");
        public static readonly int moveUpInstant = Animator.StringToHash("move up instant");
        public static readonly int shakeOnWind = Animator.StringToHash("shake on wind");
    }

    [Interface(typeof(ICutscene))]
    public MonoBehaviour    m_cutsceneShakeInWind;
    /// <summary>
    /// Set when the shake cutscene ends, letting later shakes skip it; only the state itself is
    /// archived.
    /// </summary>
    bool cutsceneShakeInWindDone;
    [Interface(typeof(ICutscene))]
    public MonoBehaviour    m_cutscenePushInWind;
    bool cutscenePushInWindDone;
    [Flatten(false)]
    public AnimMoveParams animMoveParams;

    State state;
    readonly Archive archive = new Archive();
    readonly List<Wind>      windInContact = new List<Wind>();
    /// <summary>
    /// The wind that triggered the running cutscene; CS_windArrivalEnd forwards values to it while
    /// it is set.
    /// </summary>
    Wind contextualWind;
    float windArrivalEnd;
    
    private class Archive : PersistentArchive<State> { }
    BaseArchive IArchiveClient.archive => archive;

    void writeArchive(State _state)
    {
        archive.persistent = _state;
    }
    
    enum State
    {
        Invalid,

        Stuck,
        ShakeOnWind,
        PushedByWind,
    }

    #region Accessors

    ICutscene cutsceneShakeInWind => (ICutscene)m_cutsceneShakeInWind;
    ICutscene cutscenePushInWind => (ICutscene)m_cutscenePushInWind;

    #endregion

    void goToState(State _state, bool _instant = false)
    {
        if (state == _state) return;
        state = _state;
        // Each change is persisted before its effects run.
        writeArchive(state);

        switch (state)
        {
            case State.ShakeOnWind:
                animMoveParams.setTrigger(AnimMoveParams.shakeOnWind);
                GameSave.current.swampUndergroundWindstoneWindCount = 1;
                break;

            case State.Stuck:
                animMoveParams.setTrigger(AnimMoveParams.stuckIdle);
                GameSave.current.swampUndergroundWindstoneWindCount = 0;
                break;

            case State.PushedByWind:
                // The pushed state always uses the instant move-up trigger.
                animMoveParams.setTrigger(AnimMoveParams.moveUpInstant);
                GameSave.current.swampUndergroundWindstoneWindCount = 2;
                break;
        }
    }

    protected override void Start()
    {
        base.Start();

        // An archived Invalid counts as no saved state and falls back to Stuck.
        if (archive.hasPersistent && archive.persistent != State.Invalid)
            goToState(archive.persistent, /*instant:*/true);
        else
            goToState(State.Stuck, /*instant:*/ true);
    }

    bool IWindBlocker.blocking => true;

    /// <summary>
    /// The blocking point is 10 units above the stone.
    /// </summary>
    Vector2 IWindBlocker.blockingPosition => transform.position2d() + Vector2.up * 10;

    void IWindBlocker.onWindEnterBlocker(Wind _wind)
    {
        // addOnce keeps a wind from being counted twice.
        windInContact.addOnce(_wind);
        switch (state)
        {
            case State.Stuck:
                if (windInContact.Count == 0)
                {
                    return;
                }
                // After the first cutscene, shaking starts directly; while that cutscene is
                // playing, further winds do nothing here.
                if (cutsceneShakeInWindDone)
                {
                    goToState(State.ShakeOnWind);
                    break;
                }
                if (cutsceneShakeInWind.isPlaying)
                {
                    break;
                }
                StartCoroutine(doShakeInWindSequence(_wind));
                break;

            case State.ShakeOnWind:
                // Pushing needs at least two winds in contact.
                if (windInContact.Count <= 1)
                {
                    break;
                }
                if (cutscenePushInWindDone)
                {
                    goToState(State.PushedByWind);
                    break;
                }
                if (cutscenePushInWind.isPlaying)
                {
                    break;
                }
                StartCoroutine(doPushInWindSequence(_wind));
                break;
        }
    }

    void IWindBlocker.onWindExitBlocker(Wind _wind)
    {
        windInContact.Remove(_wind);
        // The state is left alone while any wind remains; PushedByWind is never undone here.
        if (windInContact.Count > 0)
        {
            return;
        }
        if (state != State.ShakeOnWind)
        {
            return;
        }
        goToState(State.Stuck);
    }

    IEnumerator doShakeInWindSequence(Wind _wind)
    {
        contextualWind = _wind;
        cutsceneShakeInWind.play();

        // Polls once per frame until the cutscene ends, then marks it done and enters the state.
        while (cutsceneShakeInWind.isPlaying)
        {
            yield return Wait.forNextFrame;
        }

        cutsceneShakeInWindDone = true;
        goToState(State.ShakeOnWind);
        contextualWind = null;
    }
    IEnumerator doPushInWindSequence(Wind _wind)
    {
        contextualWind = _wind;
        cutscenePushInWind.play();

        while (cutscenePushInWind.isPlaying)
        {
            yield return Wait.forNextFrame;
        }

        cutscenePushInWindDone = true;
        goToState(State.PushedByWind);
        
        // A final replay at 1 runs after the push state has been entered.
        if (contextualWind) contextualWind.onCutsceneWindArrivalReplay(1);

        contextualWind = null;
    }

    #region Seasons

    public float CS_windArrivalEnd
    {
        get => windArrivalEnd;
        set
        {
            windArrivalEnd = value;
            // Cutscenes drive this value; outside a sequence it is only stored.
            if (!contextualWind) return;
            contextualWind.onCutsceneWindArrivalReplay(value);
        }
    }

    #endregion
}

} // namespace ZaltaTia.Seasons
