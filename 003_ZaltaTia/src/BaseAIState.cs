/*
 * Base class for states of a typed state machine: init stores the machine, from which each state
 * reads its owner and the time spent in the current state, so init must run before those are used.
 * The enter, exit and update hooks do nothing unless overridden.
 */
using System;
using System.Diagnostics;
using ZaltaTia.Seasons;
using Debug = UnityEngine.Debug;

namespace ZaltaTia
{
    
    public abstract class BaseAIState<TOwner, TStateList, TState> 
        where TOwner : BaseMonoBehaviour 
        where TStateList : BaseAIStateMachine<TOwner, TStateList, TState> 
        where TState : BaseAIState<TOwner, TStateList, TState>
    {
        [NonSerialized] TStateList m_states;

        public virtual void init(TStateList _stateList) {
            m_states = _stateList;
        }

        protected TStateList states => m_states;
        protected TOwner owner => m_states.owner;
        protected float timeInState => m_states.currentStateTimer;
        
        public virtual void onStateEnter() {}
        public virtual void onStateExit()  {}
        public virtual void onStateUpdate(float _dt)  {}
    }
}
