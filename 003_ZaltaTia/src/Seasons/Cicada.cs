/*
 * Drives a guardian creature through Hidden and Visible states, turning each state change into
 * animator triggers or a reveal cutscene. It registers with LocustManager while enabled and starts
 * hidden at Start unless its state was already set. It is revealed through onReveal or CS_Visible.
 * onGrantSeasonSpirit plays a second cutscene without changing state.
 */
namespace ZaltaTia.Seasons {
	using Swing;
	using System;
	using UnityEngine;

	public abstract class Cicada : BaseMonoBehaviour {
		public enum State {
			Invalid,
			Hidden,
			Visible
		}
		
		[Serializable]
		public class AnimatorParameters {
			/// <summary>
			/// Each trigger name is hashed once for the type, so calls never hash the names again.
			/// </summary>
			public static readonly int hidden = Animator.StringToHash( "hidden" );
			public static readonly int appear = Animator.StringToHash( "appear" );
			public static readonly int idle = Animator.StringToHash( "idle" );
			public Animator animator;
			/// <summary>
			/// Clearing all three triggers before setting a new one stops a trigger that was set
			/// but not yet consumed by the animator from firing after the new one.
			/// </summary>
			public void resetTriggers() {
				animator.ResetTrigger( appear );
				animator.ResetTrigger( hidden );
				animator.ResetTrigger( idle );
			}
			public void setTrigger( int _triggerHash ) {
				animator.SetTrigger( _triggerHash );
			}
			public void setBool( int _boolHash, bool _value ) {
				animator.SetBool( _boolHash, _value );
			}
		}
		
		[Tooltip("a link to the helper that will spawn the spirit. This should not be necessary since we should play a cutscene and spawn this from a cutscene?")]
		public CutsceneSeasonSpiritHelper seasonSpiritHelper;
		
		[Interface( typeof(ICutscene), ObjectRefType.SceneObject )]
		[Tooltip("The cutscene that reveal the guardian after the locusts are all gathered in the circle")]
		public MonoBehaviour m_revealedByLocustCutscene;
		
		[Interface( typeof(ICutscene), ObjectRefType.SceneObject )]
		[Tooltip("The cutscene that shows the guardian releasing the season. When we go back near it after it has been revealed by the locust")]
		public MonoBehaviour m_grantSeasonCutscene;
		
		/// <summary>
		/// These are explicit casts of the inspector fields, so they throw InvalidCastException if
		/// the assigned component does not implement ICutscene.
		/// </summary>
		public ICutscene revealedByLocustCutscene { get { return (ICutscene) m_revealedByLocustCutscene;} }
		public ICutscene grantSeasonCutscene 	  { get { return (ICutscene) m_grantSeasonCutscene;} }
		
		public AnimatorParameters animParams;
		
		private State state = State.Invalid;
		
		/// <summary>
		/// Returns at once when already in the requested state, so a repeated reveal neither
		/// replays the cutscene nor fires triggers again. The state is stored before acting, so
		/// isVisible is already true while a non-instant reveal is still playing its cutscene.
		/// </summary>
		private void goToState( State _state, bool _instant = false ) {
			if( state == _state ) { return; }
			state = _state;
			switch( state ) {
				case State.Invalid: {
				break; }
				case State.Hidden: {
					animParams.resetTriggers();
					animParams.setTrigger(AnimatorParameters.hidden);
				break; }
				case State.Visible: {
					// An instant reveal jumps straight to the idle trigger; otherwise the reveal
					// cutscene is played and no trigger is set here.
					if( _instant ) {
						animParams.resetTriggers();
						animParams.setTrigger(AnimatorParameters.idle);
					} else {
						revealedByLocustCutscene.play();
					}
				break; }
			}
		}
		
		protected override void OnEnable() {
			base.dummy_OnEnable();
			LocustManager.register( this );
		}
		
		protected override void OnDisable() {
			base.dummy_OnDisable();
			LocustManager.unregister( this );
		}
		
		protected override void Start() {
			base.dummy_Start();
			// Hidden is forced only when nothing has set a state yet, so a reveal that happened
			// before Start is not undone.
			if( state == State.Invalid ) {
				goToState( State.Hidden, true );
			}
		}
		
		public void onReveal( bool _instant = false ) {
			goToState( State.Visible, _instant );
		}
		
		public bool isVisible { get { return state == State.Visible; } }
		
		public void onGrantSeasonSpirit() {
			grantSeasonCutscene.play();
		}
		
		/// <summary>
		/// Ignored outside play mode. After a non-instant onReveal the state is already Visible, so
		/// this call returns early and sets no trigger.
		/// </summary>
		public void CS_Visible() {
			if( !Application.isPlaying ) { return; }
			goToState( State.Visible, _instant:true );
		}
	}
}
