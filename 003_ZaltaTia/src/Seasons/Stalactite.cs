/*
 * Drives a stalactite through frozen, thawed, falling and landed states. It listens for season
 * changes: winter freezes it and any other season thaws it. A stim entering it makes it fall. On
 * falling it raycasts down for ground and slides the frozen part there at fallSpeed. On landing it
 * enables its collider and plays a feedback.
 */
using UnityEngine;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using Swing.Farseer;
using FarseerPhysics.Unity;
using FarseerPhysics;
using Swing.Geometry;

namespace ZaltaTia.Seasons {
  public abstract class Stalactite : BaseMonoBehaviour, IEventListener<YapStim>, ISeasonTransitionStartListener {
    public enum State {
      Unknown,
      Unfrozen,
      Frozen,
      Falling,
      Felt
    }

    public Transform frozenPart, unfrozenPart;
    public Phantom phantom;
    public CarpetCollider collider;
    public Transform collisionTarget;
    private State m_state;
    /// <summary>
    /// The setter ignores an unchanged value, so each state's entry actions run once per change.
    /// </summary>
    private State state {
      get {
        return m_state;
      }
      set {
        if (value == m_state) {
          return;
        }

        m_state = value;

        switch (m_state) {
          case State.Frozen:
            frozenPart.gameObject.SetActive(true);
            // Returns the frozen part to its start point, so a fallen stalactite reappears on top
            // when it freezes again.
            frozenPart.transform.position = posInit;
            unfrozenPart.gameObject.SetActive(false);
            phantom.enabled = true;
            collider.enabled = false;
            break;
          case State.Unfrozen:
            frozenPart.gameObject.SetActive(false);
            unfrozenPart.gameObject.SetActive(true);
            collider.enabled = false;
            break;
          case State.Falling: {
              RayCastParams rayCastParams = new RayCastParams();
              // Counts only chain shapes whose UserData is an ICollider as ground.
              rayCastParams.callback = (_fixture, _index) => {

                if (_fixture.Shape.ShapeType != ShapeType.Chain) {
                  return false;
                }
                if (_fixture.UserData == null) {
                  return false;
                }
                if ((_fixture.UserData is ICollider) == false) {
                  return false;
                }

                return true;
              };
              rayCastParams.startPos = collisionTarget.position;
              // Searches at most 15 units below the collision point.
              rayCastParams.endPos = rayCastParams.startPos - new Vector2(0, 15);
              rayCastParams.depth = transform.position.z;
              rayCastParams.collisionGroup = CollisionGroup.Default;
              RayCastResult rayCast = PhysicsWorld.collision.raycast(ref rayCastParams);

              fallFrom = posInit;
              // Subtracting collisionTarget's local offset makes collisionTarget, not the pivot,
              // end on the hit point.
              fallTo = rayCast.posAtTOI - (Vector2)collisionTarget.localPosition;
              fallTo.z = posInit.z;
              // Duration from distance: 5 units at fallSpeed 10 takes 0.5 s.
              fallTime = Vector2.Distance(fallFrom, fallTo) / fallSpeed;
              fallTimeDone = 0;

              phantom.enabled = false;
            }
            break;
          case State.Felt:
            collider.enabled = true;
            Manager.feedback.play(Feedback.bank.stalactite.touchGround, collisionTarget.position, this);
            break;
        }
      }
    }
    public float fallSpeed = 10;

    Vector3 posInit;
    Vector3 fallFrom;
    Vector3 fallTo;
    float fallTime;
    float fallTimeDone;

    /// <summary>
    /// Season callbacks are registered only while the component is enabled.
    /// </summary>
    protected override void OnEnable() {
      dummy_OnEnable();
      registerCallback();
    }
    protected override void OnDisable() {
      dummy_OnDisable();
      unregisterCallback();
    }
    protected override void Start() {
      dummy_Start();
      // Captured before the first state change because the Frozen entry moves the part to posInit.
      posInit = frozenPart.position;
      state = (Manager.seasons.season == Season.Winter) ? State.Frozen : State.Unfrozen;
    }
    protected override void Update() {
      dummy_Update();
      updateState();
    }

    private void registerCallback() {
      Manager.seasons.register(this);
    }
    private void unregisterCallback() {
      Manager.seasons.unregister(this);
    }

    void ISeasonTransitionStartListener.onSeasonTransitionStart(Season _from, Season _to) {
      switch (_to) {
        case Season.Winter:
          state = State.Frozen;
          break;
        default:
          state = State.Unfrozen;
          break;
      }
    }

    private void updateState() {
      switch (state) {
        case State.Falling:
          fallTimeDone += Time.deltaTime;
          frozenPart.transform.position = Vector3.Lerp(fallFrom, fallTo, Mathf.Clamp01(fallTimeDone / fallTime));
          // The lerp above is clamped at 1 first, so the part rests exactly at fallTo when it
          // lands.
          if (fallTimeDone > fallTime) {
            state = State.Felt;
          }
          break;
      }
    }

    /// <summary>
    /// Only the Enter phase of a stim triggers the fall.
    /// </summary>
    void IEventListener<YapStim>.onEvent(YapStim _stim) {
      switch (_stim.state) {
        case StimEventState.Enter:
          state = State.Falling;
          break;
      }
    }
  }
}
