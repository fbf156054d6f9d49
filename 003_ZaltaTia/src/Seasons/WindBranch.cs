/*
 * Animates a branch that bends in wind through a two-state machine, idle and in-wind. WindStim
 * events set or clear the wind the branch currently feels. Each Update runs the current state,
 * which counts a delay down while the wind is strong or weak enough and then switches state,
 * flipping the animator's wind bool. Start gives each state its owner before choosing idle,
 * because entering a state reads the owner's animator and delay.
 */
using System;
using ZaltaTia;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZaltaTia.Seasons
{
  public abstract class WindBranch : BaseMonoBehaviour<WindBranch>, IEventListener<WindStim>
  {
    [Serializable]
    public class AnimatorParameters
    {
      /// <summary>
      /// Hashed once and shared by every instance.
      /// </summary>
      public static readonly int windOffOn = Animator.StringToHash("blend wind off on");
      public static readonly int wind = Animator.StringToHash("wind");
      
      public Animator animator;
      public void setFloat(int _id, float _value)
      {
        this.animator.SetFloat(_id, _value);
      }
      public float getFloat(int _id)
      {
        return this.animator.GetFloat(_id);
      }

      public void setWind(bool _value)
      {
        this.animator.SetBool(wind, _value);
      }
    }
    
    [Serializable]
    protected abstract class State
    {
      public void init(WindBranch _owner)
      {
        this.owner = _owner;
      }

      protected WindBranch owner { get; private set; }

      public virtual void onStateEnter()
      {
        
      }

      public virtual void onStateExit()
      {
        
      }

      public virtual void onStateUpdate(float _dt)
      {

      }
    }

    /// <summary>
    /// setFirstState must run before the current setter is used, because the setter calls
    /// onStateExit on the existing state.
    /// </summary>
    [Serializable]
    protected class StateList
    {
      public StateIdle idle;
      public StateInWind wind;

      public float currentStateTimer { get; private set; }

      private State m_previous;

      [NotNull]
      private State m_current;

      [NotNull]
      public State current
      {
        get { return this.m_current; }
        // Exits the old state, resets the timer and records the old state as previous before
        // entering the new one; setting the same state does nothing.
        set
        {
          Swing.DebugExt.AssertException(value != null, "don't set currentState to null!");

          if (this.m_current == value)
          {
            return;
          }

          this.m_current.onStateExit();
          this.currentStateTimer = 0f;
          this.m_previous = this.m_current;
          this.m_current = value;
          this.m_current.onStateEnter();
        }
      }

      public State previous { get { return this.m_previous; } }

      internal void update(float _dt)
      {
        this.current.onStateUpdate(_dt);
        this.currentStateTimer += _dt;
      }

      public void setFirstState([NotNull] State _state)
      {
        this.m_current = _state;
        this.m_current.onStateEnter();
      }
    }

    [Serializable]
    protected class StateInWind : State
    {
      private float delayWindTimer;

      /// <summary>
      /// The timer starts full on entry and counts down only on frames that meet the leave
      /// condition. It is not restored when the wind recovers, so such frames add up.
      /// </summary>
      public override void onStateEnter()
      {
        base.onStateEnter();
        this.owner.animParam.setWind(true);
        this.delayWindTimer = this.owner.stateChangeDelay;
      }

      public override void onStateUpdate(float _dt)
      {
        base.onStateUpdate(_dt);

        // Example: windPowerToMove 0.3 means the branch enters above 0.3 but leaves below 0.7; at
        // 0.5 both thresholds are 0.5.
        if( !this.owner.wind || this.owner.wind.power < 1f - this.owner.windPowerToMove)
        {
          delayWindTimer -= _dt;
          if(delayWindTimer < 0f)
          {
            // Tells idle's entry to clear the animator's wind bool; the first entry, from
            // setFirstState, leaves the bool untouched.
            this.owner.states.idle.isGetDown = true;
            this.owner.states.current = this.owner.states.idle;
          }
        }
      }
    }

    [Serializable]
    protected class StateIdle : State
    {
      private float delayWindTimer;

      public bool isGetDown { get; set; }

      public override void onStateEnter()
      {
        base.onStateEnter();
        if (isGetDown)
        {
          this.owner.animParam.setWind(false);
          this.isGetDown = false;
        }
        this.delayWindTimer = this.owner.stateChangeDelay;
      }

      public override void onStateUpdate(float _dt)
      {
        base.onStateUpdate(_dt);
        if (this.owner.wind && this.owner.wind.attract && this.owner.wind.power > this.owner.windPowerToMove)
        {
          delayWindTimer -= _dt;
          if(delayWindTimer < 0f)
          {
            this.owner.states.current = this.owner.states.wind;
          }
        }
      }
    }

    public float stateChangeDelay;
    public Phantom phantom;
    private Wind wind;
    public AnimatorParameters animParam;
    [Range(0, 1)]
    public float windPowerToMove = 0.5f;
    
    [SerializeField]
    private StateList states;
    [NonSerialized]
    private State[] stateArray;

    private void initStates()
    {
      this.stateArray = new State[]
      {
        this.states.idle,
        this.states.wind
      };

      foreach (var state in this.stateArray)
      {
        state.init(this);
      }
    }

    private void selectFirsState()
    {
      this.states.setFirstState(this.states.idle);
    }

    void IEventListener<WindStim>.onEvent(WindStim _data)
    {
      // Any event other than Enter clears the stored wind, whichever wind it comes from.
      this.wind = _data.state == StimEventState.Enter ? _data.wind : null;
    }

    protected override void Start()
    {
      base.Start();

      this.phantom.sendMessageRoot = this.gameObject;

      this.initStates();
      this.selectFirsState();
    }

    protected override void Update()
    {
      base.Update();
      // Calls the state directly rather than through StateList.update, so this path does not
      // advance currentStateTimer.
      this.states.current.onStateUpdate(Time.deltaTime);
    }
  }
}
