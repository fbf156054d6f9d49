using System;
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Project/Sources/Monster/AI/BaseAIStateMachine.cs
	/// </summary>

	public abstract class BaseAIStateMachine<TOwner,TStateList, TState> 
		where TOwner : BaseMonoBehaviour 
		where TStateList : BaseAIStateMachine<TOwner, TStateList, TState> 
		where TState : BaseAIState<TOwner, TStateList, TState>
	{

		/// <summary>
		/// The owner
		/// </summary>
		public TOwner owner { get; private set; }
		
		public virtual void init(TOwner _owner)
		{
			owner = _owner;
		}

		/// <summary>
		/// Adds a state.
		/// </summary>
		/// <param name="_state">State.</param>
		protected void addState(TState _state)
		{
			// Only hands the machine to the state. It does not make the state current and keeps no
			// list of states.
			_state.init((TStateList)this);
		}
		
		/// <summary>
		/// Gets the time spent in the current state.
		/// </summary>
		/// <value>The time spent in the current state.</value>
		public float currentStateTimer { get; private set; }

		/// <summary>
		/// Gets the previous.
		/// </summary>
		/// <value>The previous.</value>
		public TState previous{get{return m_previous;}}
		[NonSerialized]
		TState m_previous;
		/// <summary>
		/// Gets or sets the current.
		/// </summary>
		/// <value>The current.</value>
		[NotNull]
		public TState current
		{
			get {return m_current;}
										set {
											
											// Order: exit the old state, reset the timer, record
											// the previous state, enter the new one. Assigning the
											// same state again keeps the timer and skips exit and
											// enter.
											DebugExt.AssertException(value != null, "don't set currentState to null!");
											
											// if it's unchanged
											if (m_current == value)
											{
												return;
											}
											
											// perform state exit
											if (m_current != null)
											{
												m_current.onStateExit();
											}
											
											// reset timer
											currentStateTimer = 0;
											// set current
											m_previous = m_current;
											m_current = value;
											
											// perform enter
											m_current.onStateEnter();
										}
		}[NonSerialized]TState m_current;

		/// <summary>
		/// Update against the specified _dt.
		/// </summary>
		/// <param name="_dt">Time delta.</param>
		public void update(float _dt)
		{
			// update the state
			var state = current;
			// current must already be set. The timer advances after onStateUpdate, so the state
			// sees the time accumulated before this _dt.
			state.onStateUpdate(_dt);
			
			// update behavior tree timer
			currentStateTimer += _dt;
		}
   }
}
