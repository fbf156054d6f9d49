/*
 * Toggles a waterfall generator through the seasonal activation protocol. queryActivation offers a
 * season activation only when the current season would change the state. onActivation switches to
 * Active outside winter and to Inactive in winter. goToState fires the animator trigger and, after
 * waterfallDelay, updates the optional waterfall. A flag blocks new queries between an accepted
 * query and its activation.
 */
using UnityEngine;

using ZaltaTia;
using System.Collections;

namespace ZaltaTia.Seasons
{

public abstract class WaterfallGenerator : BaseMonoBehaviour, IActivableGpe
{
    [System.Serializable]
    public class AnimatorParameters
    {
        public Animator animator;

        public void SetTrigger(int _trigger)
        {
            animator.SetTrigger(_trigger);
        }
        public static readonly int activate = Animator.StringToHash("activate");
        public static readonly int disactivate = Animator.StringToHash("disactivate");
    }

    public AnimatorParameters animParams;
    public State state;
    public FeedbackPlayer feedbackPlayer;
    public Waterfall waterfall;
    public float waterfallDelay = 0;
    /// <summary>
    /// The first activation makes the waterfall appear; later ones only switch it between liquid
    /// and solid.
    /// </summary>
    private bool waterfallAppeared = false;

    private bool waitingActivation = false;

    public enum State
    {
        Inactive,
        Active
    }

    public void goToState(State _state)
    {
        if (state == _state) return;
        state = _state;

        switch (state)
        {
            case State.Active:
                animParams.SetTrigger(AnimatorParameters.activate);
                if(waterfall != null)
                {
                    if (waterfallAppeared == false)
                    {
                        waterfallAppeared = true;
                        StartCoroutine(waterfallAppearWithDelay(waterfallDelay));
                    }
                    else 
                        StartCoroutine(waterfallChangeStateWithDelay(true, waterfallDelay));
                } 
                break;

            case State.Inactive:
                animParams.SetTrigger(AnimatorParameters.disactivate);
                if (waterfall != null)
                    StartCoroutine(waterfallChangeStateWithDelay(false, waterfallDelay));
                break;
        }
    }

    protected override void Start()
    {
        base.Start();

        // Assigned directly, so no trigger or coroutine runs at start and any inspector value is
        // overridden.
        state = State.Inactive;
        if(waterfall != null)
            waterfall.hide();
    }

    ActivableGpeQueryResult IActivableGpe.queryActivation()
    {
        // A pending activation or a missing waterfall declines the query.
        if (waitingActivation) return ActivableGpeQueryResult.Discard;
        if (!waterfall) return ActivableGpeQueryResult.Discard;

        Season s = Manager.seasons.season;
        

        bool doesReply = false;
        switch (s)
        {
            case Season.Spring:
            case Season.Summer:
            case Season.Autumn:
                // Warm seasons reply only to turn an inactive generator on; winter replies only to
                // turn an active one off.
                doesReply = state == State.Inactive;
                break;
            case Season.Winter:
                doesReply = state == State.Active;
                break;
        }

        if (!doesReply) return ActivableGpeQueryResult.Discard;

        // Held until onActivation, so repeat queries are discarded in the meantime.
        waitingActivation = true;
        return ActivableGpeQueryResult.SeasonActivation;
    }

    void IActivableGpe.onActivation(GpeActivator _activator, System.Action _activationDoneCallback)
    {
        waitingActivation = false;

        if(_activator.activationType == GpeActivator.ActivationType.Season)
        {
            switch(_activator.season)
            {
                case Season.Spring:
                case Season.Summer:
                case Season.Autumn:
                    goToState(State.Active);
                    break;

                case Season.Winter:
                    goToState(State.Inactive);
                    break;
            }
        }

        // Called for every activation type, even when the state did not change.
        _activationDoneCallback();
    }

    bool IActivableGpe.shouldCancelActivation(GpeActivator _activator)
    {
        return false;
    }

    IEnumerator waterfallAppearWithDelay(float _delay)
    {
        yield return Wait.forSeconds(_delay);
        // The waterfall is checked again after the wait.
        if (waterfall != null) waterfall.appear();
        yield return null;
    }

    IEnumerator waterfallChangeStateWithDelay(bool _isLiquid, float _delay)
    {
        yield return Wait.forSeconds(_delay);
        if(_isLiquid) waterfall.toLiquidState();
        else waterfall.toSolidState();
        yield return null;
    }
}

} // namespace ZaltaTia.Seasons
