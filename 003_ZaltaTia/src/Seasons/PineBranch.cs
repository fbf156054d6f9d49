/*
 * Drives a branch attached to a ribbon through a one-way sequence: hidden, an optional appear
 * delay, grow, deploy, a timed rotation to its resting angle, then idle. Two things move it
 * forward: the ribbon's length cursor passing thresholds drawn once per instance in Awake, and
 * AttachPointEvents that hide the branch or start it appearing. Update counts timers down and
 * checks thresholds, while changeState does the entry work for each state. During Grow and Deploy
 * the attach point calls updatePivot so the branch follows the ribbon at a fixed lean; after that,
 * the deploy tween sets the rotation.
 */
using UnityEngine;

using ZaltaTia;
using Swing.Geometry;
using Swing;

namespace ZaltaTia.Seasons
{
using Ribbon = Swing.Geometry.Ribbon;

public abstract class PineBranch : BaseMonoBehaviour, IEventListener<AttachPointEvent>, RibbonAttachPoint.ICustomRotationProvider
{
    /// <summary>
    /// With a value of 1, the Hidden check lengthCursor &gt; growCursor passes only if the cursor
    /// goes above 1, so growth is left to the Appear path.
    /// </summary>
    [Range(0, 1)]
    [Tooltip("Set this to automatically grow after the tree reaches a certain cursor, otherwise leave to 1 to grow via AttachPointEvent")]
    public FloatRange growRange = 1;
    [Tooltip("Time to wait after AttachPointEvent (to avoid overlapping with the tip)")]
    public float appearDelay = 1;
    [Range(0, 1)]
    [Tooltip("Set this to automatically deploy after the tree reaches a certain cursor")]
    public FloatRange deployRange = 0.95f;
    [Tooltip("The angle between the branch and the trunk during growth")]
    public Angle growAngleOffset = Angle.fromDegrees(15);
    [Tooltip("The angle between the branch and the trunk after growth")]
    public Angle deployAngleOffset = Angle.fromDegrees(5);
    public float deployRotationDelay = 1;
    public float deployRotationDuration = 1;

    public Animator animator;
    public AnimationCollider collider;
    public RibbonAttachPoint attachPoint;

    // state
    State state;
    /// <summary>
    /// Thresholds drawn once in Awake from growRange and deployRange, so each instance can react at
    /// a slightly different point along the ribbon.
    /// </summary>
    float growCursor;
    float deployCursor;
    /// <summary>
    /// Cosine and sine of the grow angle, cached so updatePivot can rotate without recomputing them
    /// on every call.
    /// </summary>
    Vector2 growAngleCosSin;
    /// <summary>
    /// Countdown shared by Appear, Deploy and DeployRotate; entering each of these states
    /// overwrites it.
    /// </summary>
    float timer;
    /// <summary>
    /// Up vectors that DeployRotate slerps between: the start is read when that state is entered,
    /// and the end is fixed in Awake.
    /// </summary>
    Vector3 deployRotateStart;
    Vector3 deployRotateEnd;

    /// <summary>
    /// Order matters: changeState enables the animator object only for values from Grow onward. The
    /// default Invalid makes updateState do nothing until an event or idleInstant sets a state.
    /// </summary>
    enum State
    {
        Invalid,

        Hidden,
        Appear,
        Grow,
        Deploy,
        DeployRotate,
        Idle,
    };

    #region Accessors

    Ribbon ribbon => attachPoint.ribbon;

    #endregion

    void IEventListener<AttachPointEvent>.onEvent(AttachPointEvent _event)
    {
        switch (_event.state)
        {
            // Dropping below the attach distance hides the branch and hands growth back to the
            // threshold check; rising above it starts the appear delay.
            case AttachPointEvent.State.BelowAttachDistance: changeState(State.Hidden); break;
            case AttachPointEvent.State.AboveAttachDistance: changeState(State.Appear); break;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        growCursor   = growRange  .random;
        deployCursor = deployRange.random;

        // Lets the attach point hand rotation to updatePivot, which acts only during Grow and
        // Deploy.
        attachPoint.customRotationProvider = this;

        // A mirrored transform negates the angle, so the branch still leans the same way relative
        // to the trunk.
        var growAngle = transform.isLocalFlippedX() ? -growAngleOffset : growAngleOffset;
        growAngleCosSin.x = growAngle.cos;
        growAngleCosSin.y = growAngle.sin;
        
        var deployAngle = transform.isLocalFlippedX() ? -deployAngleOffset : deployAngleOffset;
        // Final up vector is Vector3.up rotated by the deploy offset; Idle applies it as the local
        // up.
        deployRotateEnd = Vector3.up.rotate(deployAngle);
    }

    protected override void Update()
    {
        base.Update();

        updateState();
    }

    /// <summary>
    /// Jumps straight to the resting pose and also fires the animator's instant idle trigger; does
    /// nothing if the branch is already Idle.
    /// </summary>
    public void idleInstant() => changeState(State.Idle, /*instant:*/true);

    #region State Machine

    void changeState(State _newState, bool _instant = false)
    {
        // Re-entering the current state is ignored, so timers and triggers are not restarted.
        if (state == _newState) return;
        state = _newState;

        // Hidden and Appear disable the animated object; Grow and every later state enable it.
        animator.gameObject.SetActive(state >= State.Grow);

        switch (state)
        {
            case State.Appear:
                timer = appearDelay;
                break;
            
            case State.Grow:
                animator.SetTrigger("grow");
                break;

            case State.Deploy:
                animator.SetTrigger("deploy");
                timer = deployRotationDelay;
                break;

            case State.DeployRotate:
                timer = deployRotationDuration;
                // The tween starts from whatever orientation updatePivot last set during Deploy.
                deployRotateStart = transform.localUp();
                break;

            case State.Idle:
                // Snaps to the final angle, so the result does not depend on how close the last
                // tween frame came.
                transform.localUp(deployRotateEnd);
                if (_instant) animator.SetTrigger("idle instant");
                break;
        }
    }

    void updateState()
    {
        switch (state)
        {
            case State.Hidden:
                if (ribbon.lengthCursor > growCursor) changeState(State.Grow);
                break;

            case State.Appear:
                timer -= Time.deltaTime;
                if (timer <= 0) changeState(State.Grow);
                break;

            case State.Grow:
                if (ribbon.lengthCursor > deployCursor) changeState(State.Deploy);
                break;

            case State.Deploy:
                timer -= Time.deltaTime;
                if (timer <= 0) changeState(State.DeployRotate);
                break;

            case State.DeployRotate:
                timer -= Time.deltaTime;
                if (timer > 0)
                {
                    // Fraction of the tween elapsed: with a 1 s duration and 0.25 s left, mix is
                    // 0.75.
                    var mix = 1 - timer / deployRotationDuration;
                    var up = Vector3.Slerp(deployRotateStart, deployRotateEnd, mix);
                    transform.localUp(up);
                }
                else
                {
                    changeState(State.Idle);
                }
                break;
        }
    }

    #endregion

    #region Implements RibbonAttachPoint::ICustomRotationProvider
    void RibbonAttachPoint.ICustomRotationProvider.updatePivot(Swing.Geometry.RibbonAttachPoint _attach, SplinePoint _point, Vector3 _pos, Vector3 _normal, float _scale)
    {
        switch (state)
        {
            case State.Grow:
            case State.Deploy:
                // The ribbon normal's perpendicular, rotated by the cached grow angle and then
                // negated, becomes the branch's up.
                var up = -_normal.perpendicular().rotate(growAngleCosSin.x, growAngleCosSin.y);
                transform.localUp(up);
                break;
        }
    }

    #endregion

    #region Public

    internal bool hasSomethingOn()
    {
        // Without a collider the branch reports that nothing is on it; otherwise any registered
        // user counts.
        if (!collider) return false;
        return collider.users.Count > 0;
    }

    #endregion
}

} // namespace ZaltaTia.Seasons
