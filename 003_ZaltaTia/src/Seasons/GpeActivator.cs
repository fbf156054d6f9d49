/*
 * Flies an activator object from an emitter to a receiver slot and makes it activate that
 * receiver. Activation happens either on arrival (season activation) or when a yap reaches it
 * while it sits on the slot. Three serialized states own the behaviour: pooled, heading to the
 * receiver and on the receiver. StateList runs the current state on each Update and times it.
 * headToReceiver starts a trip, checkCancelActivation pools the object when the receiver is gone
 * or asks to cancel, and yap stimuli are deferred to the end of the frame.
 */
using Swing;
using ZaltaTia;
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class GpeActivator
	: BaseMonoBehaviour, IEventListener<YapStim>
	{
		/// <summary>
		/// Selects the trail, impact and yap feedbacks; Spirit falls through to the generic ones.
		/// </summary>
		public enum Type {
			Spirit,
			Autumn,
			Spring,
			Summer,
			Winter
		}
		
		public enum ActivationType {
			Season,
			Yap
		}
		
		[Serializable]
		protected abstract class State {
			/// <summary>
			/// Set by init; every state must be initialized before it is entered, since all of its
			/// accessors go through owner.
			/// </summary>
			protected GpeActivator owner { get; private set; }
			
			/// <summary>
			/// This is the state list's timer, which measures time spent in whatever state is
			/// current.
			/// </summary>
			protected float timeInState { get{ return owner.states.currentStateTimer; } }
			
			public virtual void init( GpeActivator _owner ) {
				owner = _owner;
			}
			
			public virtual void onStateEnter()                 {}
			public virtual void onStateExit()                  {}
			public virtual void onStateUpdate( float _dt )     {}
			
			protected StateList states { get { return owner.states; } }
			protected GpeActivatorReceiver receiver { get { return owner.receiver; } }
			protected GpeActivatorEmitter emitter { get { return owner.emitter; } }
		}
		
		[Serializable]
		protected class StateList {
			public float currentStateTimer { get; private set; }
			
			public StatePooled pooled;
			public StateHeadingReceiver headingReceiver;
			public StateOnReceiver onReceiver;
			
			State m_previous;
			
			[NotNull]
			State m_current;
			
			[NotNull]
			public State current {
				get { return m_current; }
				// Transition order: exit the old state, reset the timer, remember the old state as
				// previous, then enter the new one. Assigning the current state again does
				// nothing, which makes repeated pooling requests harmless.
				set {
					DebugExt.AssertException( value != null, "don't set currentState to null!" );
					if( m_current == value ) { return; }
					m_current.onStateExit();
					currentStateTimer = 0f;
					m_previous = m_current;
					m_current = value;
					m_current.onStateEnter();
				}
			}
			
			public State previous { get { return m_previous; } }
			
			/// <summary>
			/// The state sees the timer before this frame's delta is added, so the first update
			/// after entering reads a time of 0.
			/// </summary>
			internal void update( float _dt ) {
				current.onStateUpdate( _dt );
				currentStateTimer += _dt;
			}

			/// <summary>
			/// Enters the first state without calling exit or resetting the timer, since there is
			/// no earlier state to leave.
			/// </summary>
			public void setFirstState( [NotNull] State _state ) {
				m_current = _state;
				m_current.onStateEnter();
			}
		} // StateList
		
		[Serializable]
		protected class StatePooled : State {
			/// <summary>
			/// Entering the pool drops the receiver, deactivates the object and hands it back to
			/// the emitter. Exiting reactivates the object and notifies the emitter before the next
			/// state's enter runs.
			/// </summary>
			public override void onStateEnter() {
				base.onStateEnter();
				
				this.owner.receiver = null;
				this.owner.gameObject.SetActive( false );
				this.emitter.onPoolEnter( owner );
			}
			
			public override void onStateExit() {
				base.onStateExit();
				
				this.owner.gameObject.SetActive( true );
				this.emitter.onPoolExit( owner );
			}
		}
		
		[Serializable]
		protected class StateHeadingReceiver : State {
			/// <summary>
			/// Keeps the activator 0.02 below the emitter's z.
			/// </summary>
			private const float zOffset = 0.02f;
			
			[Serializable]
			public class CloseHeading {
				public float maxDist = 3.0f;
				public Vector2 tangentLenMinMax = new Vector2(6.0f, 9.0f);
			}
			
			public float speed = 5.0f;
			
			[Tooltip("under this dist, the heading will be tweaked so we actually see something")]
			public CloseHeading closeHeading;
			
			float time;
			Vector2 upFrom, upTo;

			/// <summary>
			/// Flight time is the Bezier length divided by speed; for example, a 10-unit curve at
			/// speed 5 takes 2 seconds. Both tangents start as unit up vectors, and closer than
			/// closeHeading.maxDist they are lengthened so the arc stays visible. With the default
			/// values, a distance of 1.5 gives 1.5/3 = 0.5 and a tangent length of lerp(6, 9, 1 -
			/// 0.5) = 7.5, while a distance near 0 gives 9.
			/// </summary>
			public override void onStateEnter() {
				base.onStateEnter();

				var start = emitter.transform.position2d();
				var end = receiver.slotPosition;
				var distToTarget = Vector2.Distance( start, (Vector2)end );
				
				upFrom = upTo = Vector2.up;
				
				if( distToTarget < closeHeading.maxDist ) {
					float time01 = distToTarget / closeHeading.maxDist;
					float smoothT01 = Mathf.Lerp( closeHeading.tangentLenMinMax.x, closeHeading.tangentLenMinMax.y, 1f - time01 );
					upFrom *= smoothT01;
					upTo *= -smoothT01;
				}
				
				var curve = Bezier43.fromPointsAnDir(
					start, upFrom, end, upTo );
				float length = curve.evaluateLength(8, 1/8.0f);
				
				time = length / speed;
				
				// A near-zero flight time switches to the receiver state from inside this enter
				// call.
				if( time.approx( 0f ) ) { states.current = states.onReceiver; }
				
				owner.transform.position2d( start );
				owner.transform.positionZ( owner.emitter.transform.positionZ() - zOffset);
				
				owner.feedbackPlayer.play( this.feedbackTrail );
				
				owner.feedbackPlayer.play( Feedback.bank.gpeActivator.fleeing );
			}
			
			public override void onStateExit() {
				base.onStateExit();
				owner.feedbackPlayer.stop( this.feedbackTrail );
			}
			
			FeedbackController feedbackTrail {
				get {
					switch( owner.type ) {
						case Type.Autumn: return Feedback.bank.gpeActivator.trailAutumn;
						case Type.Spring: return Feedback.bank.gpeActivator.trailSpring;
						case Type.Summer: return Feedback.bank.gpeActivator.trailSummer;
						case Type.Winter: return Feedback.bank.gpeActivator.trailWinter;
						default:          return Feedback.bank.gpeActivator.trail;
					}
				}
			}
			
			/// <summary>
			/// The curve is rebuilt every frame from the current emitter and slot positions, so the
			/// path follows them if they move. Progress is the smoothed and clamped ratio of time
			/// in state to flight time, and the receiver state takes over once that ratio passes 1.
			/// </summary>
			public override void onStateUpdate( float _dt ) {
				base.onStateUpdate( _dt );
				
				var start = emitter.transform.position;
				var end = receiver.slotPosition;
				
				var curve = Bezier43.fromPointsAnDir(
					start, upFrom, end, upTo );
				
				float time01 = timeInState/this.time;
				Vector3 pos = curve.getPos( Mathf.Clamp01( time01.smooth() ) );
				pos.z -= zOffset;
				
				owner.transform.position = pos;
				
				if( time01 > 1.0f ) {
					states.current = states.onReceiver;
				}
			}
		}
		
		[Serializable]
		protected class StateOnReceiver : State {
			
			/// <summary>
			/// Snaps the activator to the slot. A season activation fires immediately. A plain
			/// SeasonActivation reports Done and pools the activator. SeasonAndYapActivation
			/// reports YapActivation and switches activationType to Yap, so the object stays to
			/// wait for a yap. The highlight plays only when activationType is Yap at this point.
			/// </summary>
			public override void onStateEnter() {
				base.onStateEnter();
				
				owner.transform.position2d( receiver.slotPosition );
				
				if( owner.activationType == ActivationType.Season ) {
					bool turnsIntoYapActivator = owner.queryType == ActivableGpeQueryResult.SeasonAndYapActivation;
					onActivate( turnsIntoYapActivator );
					if( owner.activationType == ActivationType.Season ) { return; }
				}
				
				owner.feedbackPlayer.play( Feedback.bank.generic.highlightInteraction );
			}
			
			public override void onStateExit() {
				base.onStateExit();
				owner.feedbackPlayer.stop( Feedback.bank.generic.highlightInteraction );
			}
			
			private FeedbackController feedbackImpact {
				get {
					switch( owner.type ) {
						case Type.Autumn: return Feedback.bank.gpeActivator.impactAutumn;
						case Type.Spring: return Feedback.bank.gpeActivator.impactSpring;
						case Type.Summer: return Feedback.bank.gpeActivator.impactSummer;
						case Type.Winter: return Feedback.bank.gpeActivator.impactWinter;
						default:          return Feedback.bank.gpeActivator.impact;
					}
				}
			}
			
			private FeedbackController feedbackYap {
				get {
					switch( owner.type ) {
						case Type.Autumn: return Feedback.bank.gpeActivator.yapAutumn;
						case Type.Spring: return Feedback.bank.gpeActivator.yapSpring;
						case Type.Summer: return Feedback.bank.gpeActivator.yapSummer;
						case Type.Winter: return Feedback.bank.gpeActivator.yapWinter;
						default:          return Feedback.bank.gpeActivator.yap;
					}
				}
			}
			
			/// <summary>
			/// Follows the slot every frame in case the receiver moves.
			/// </summary>
			public override void onStateUpdate( float _dt ) {
				base.onStateUpdate( _dt );
				
				owner.transform.position2d( receiver.slotPosition );
			}
			
			/// <summary>
			/// Reports PendingQuery to the receiver and returns the activator to the pool. The yap
			/// feedback plays only for Yap activation.
			/// </summary>
			public void onYap() {
				receiver.onActivation( owner, GpeActivatorReceiver.State.PendingQuery );
				if( owner.activationType == ActivationType.Yap ) { owner.feedbackPlayer.play( feedbackYap ); }
				states.current = states.pooled;
			}
			
			/// <summary>
			/// The impact feedback plays in both outcomes, after the state change.
			/// </summary>
			void onActivate( bool _turnsIntoYapActivator ) {
				receiver.onActivation(owner, _turnsIntoYapActivator ? GpeActivatorReceiver.State.YapActivation : GpeActivatorReceiver.State.Done);
				
				if( _turnsIntoYapActivator ) { owner.activationType = ActivationType.Yap; }
				else { states.current = states.pooled; }
				owner.feedbackPlayer.play( feedbackImpact );
			}
		}
		
		public Type type;
		
		[SerializeField]
		private StateList states;
		
		[NonSerialized]
		private State[] stateArray;
		
		public GpeActivatorEmitter emitter { private get; set; }
		
		[SerializeField][Header("internal")]
		private FeedbackPlayer feedbackPlayer;
		
		void initStates() {
			stateArray = new State[]{ this.states.pooled, this.states.headingReceiver, this.states.onReceiver };
			foreach( var state in stateArray ) { state.init( this ); }
		}
		
		void selectFirsState() {
			states.setFirstState( states.pooled );
		}
		
		public bool isOnReceiver() {
			return states.current == states.onReceiver;
		}
		
		/// <summary>
		/// initStates must run before selectFirsState, because entering the pooled state reads
		/// owner and emitter.
		/// </summary>
		protected override void Awake() {
			base.dummy_Awake();
			initStates();
			selectFirsState();
		}
		
		protected override void Update() {
			base.dummy_Update();
			checkCancelActivation();
			states.update(Time.deltaTime);
		}
		
		/// <summary>
		/// Skipped while seasons are transitioning. Otherwise a missing receiver, or one whose
		/// shouldCancelActivation returns true, sends the activator back to the pool; the receiver
		/// is notified first when it still exists.
		/// </summary>
		void checkCancelActivation() {
			if( Manager.seasons.isTransitioning ) { return; }
			if( receiver == null || receiver.shouldCancelActivation( this ) ) {
				if( receiver ) { receiver.onCancelActivation( this ); }
				states.current = states.pooled;
				return;
			}
		}
		
		ActivableGpeQueryResult queryType { get; set; }
		
		public ActivationType activationType { get; private set; }
		
		public Season season { get; private set; }
		
		GpeActivatorReceiver receiver { get; set; }
		
		/// <summary>
		/// Ignored while already heading to a receiver. The receiver and query are stored before
		/// the state change, because the heading state reads receiver.slotPosition when it is
		/// entered. SeasonActivation and SeasonAndYapActivation give Season activation; any other
		/// query gives Yap. The current world season is recorded in season.
		/// </summary>
		public void headToReceiver( GpeActivatorReceiver _receiver, ActivableGpeQueryResult _query ) {
			if(states.current == states.headingReceiver) { return; }
			receiver = _receiver;
			queryType = _query;
			
			bool seasonActivate = _query == ActivableGpeQueryResult.SeasonActivation || _query == ActivableGpeQueryResult.SeasonAndYapActivation;
			this.activationType = seasonActivate ? ActivationType.Season : ActivationType.Yap;
			
			this.season = Manager.seasons.season;
			
			states.current = states.headingReceiver;
		}
		
		/// <summary>
		/// Only the entering edge of a yap counts, only for Yap activation, and only while the
		/// activator sits on the receiver.
		/// </summary>
		void IEventListener<YapStim>.onEvent( YapStim _stim ) {
			if( _stim.state != StimEventState.Enter ) { return; }
			if( activationType == ActivationType.Season ) { return; }
			if( states.current != states.onReceiver ) { return; }
			
			onYanEndOfFrame();
		}
		
		/// <summary>
		/// Set while a deferred onYap is pending, so several yaps in one frame lead to a single
		/// call at the end of the frame.
		/// </summary>
		bool yapEndOfFrame;
		void onYanEndOfFrame() {
			if( yapEndOfFrame ) { return; }
			yapEndOfFrame = true;
			delayCall( Wait.forEndOfFrame, onYap );
		}
		
		void onYap() {
			yapEndOfFrame = false;
			states.onReceiver.onYap();
		}
	}
}
