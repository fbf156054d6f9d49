/*
 * Animates a ribbon opening and closing by moving its length cursor, or a SpiralRibbon's unroll
 * cursor, between two lengths. A progress value t moves at a rate derived from speed and ribbon
 * length. Each frame t is reshaped by the easing curve and mapped into a min to max window inside
 * the ribbon. trigger, startOpening, startClosing, forceOpen and forceClose change the state, and
 * Update advances the animation and settles into Open or Close at either end. Start must run
 * first, because it applies the initial state and builds the curve and rate.
 */
using System;
using ZaltaTia;
using UnityEngine;

namespace Swing.Geometry {
	public abstract class RibbonOpenClose : RibbonComponent {
		//--------------------------------------------------------------
		public enum InitialState {
			Open,
			Close
		}

		public enum Easing {
			Linear,
			EaseIn,
			EaseOut,
			EaseInOut
		}

		//--------------------------------------------------------------
		[Range(0.0f, 1.0f)] public float lengthCursorMin = 0.0f;
		[Range(0.0f, 1.0f)] public float lengthCursorMax = 1.0f;

		/// <summary>
		/// Lengths cut from the start and end before the two cursors are applied; see
		/// getLengthInfo.
		/// </summary>
		public float lengthOffsetMin = 0.0f;
		public float lengthOffsetMax = 0.0f;

		/// <summary>
		/// In length units per second. initCurve turns it into a rate of change for t.
		/// </summary>
		public float speed = 1.0f;
		public Easing easing = Easing.EaseInOut;
		public InitialState initialState = InitialState.Open;
		/// <summary>
		/// Only trigger checks this. startOpening and startClosing ignore it.
		/// </summary>
		public bool triggerOnce = true;

		//------------------------------------------------------------------
		private AnimationCurve curve = null;
		/// <summary>
		/// Progress before easing, where 0 is closed and 1 is open. forceClose and forceOpen reset
		/// it to those ends.
		/// </summary>
		private float t = 0f;
		private float oneOverDuration = 0f;
		private State state = State.Invalid;
		private bool triggered = false;
		/// <summary>
		/// Set when closing starts from Open and cleared when opening starts from Close. Only
		/// EaseIn and EaseOut read it, to choose the mirrored curve.
		/// </summary>
		private bool mirrored = false;

		//------------------------------------------------------------------
		public enum State {
			Invalid,
			Close,
			Open,
			Closing,
			Opening
		}

		public delegate void OnStateChanged( State _fromState, State _toState );
		public OnStateChanged onStateChanged = null;

		//------------------------------------------------------------------
		private void goToState( State _state ) {
			// A reversal mid-animation keeps the curve in use, so the position continues.
			if ( state == State.Open && _state == State.Closing ) mirrored = true;
			else if ( state == State.Close && _state == State.Opening ) mirrored = false;
			state = _state;
		}

		public bool isOpen {
			// Counts Opening as open, so it reports the state being moved toward.
			get { return state == State.Open || state == State.Opening; }
		}

		//------------------------------------------------------------------
		protected override void Start() {
			base.dummy_Start();

			// initState goes first so a state set earlier is not overwritten. It moves the cursor
			// without the curve, and initCurve then sets the rate Update needs.
			initState();
			initCurve();
		}

		public struct LengthInfo {
			public float total;
			public float available;
			public float min;
			public float max;
		}

		LengthInfo getLengthInfo() {
			LengthInfo info = new LengthInfo();
			info.total = ribbon.totalLength;
			// Example: total 10, both offsets 1, cursors 0.25 and 1 give available 8, min 3 and
			// max 9.
			info.available = info.total - lengthOffsetMin - lengthOffsetMax;
			info.min = lengthOffsetMin + info.available * lengthCursorMin;
			info.max = lengthOffsetMin + info.available * lengthCursorMax;
			return info;
		}

		float actualCursor {
			get {
				SpiralRibbon spiralRibbon = ribbon as SpiralRibbon;
				// Unity's object truthiness is used here. A failed cast gives null, which tests
				// false, so any other ribbon type uses lengthCursor.
				if ( spiralRibbon ) {
					return spiralRibbon.unrollCursor;
				}
				return ribbon.lengthCursor;
			}
			set {
				SpiralRibbon spiralRibbon = ribbon as SpiralRibbon;
				if ( spiralRibbon ) {
					spiralRibbon.unrollCursor = value;
				}
				else {
					ribbon.lengthCursor = value;
				}
			}
		}

		void initState() {
			// A forceOpen or forceClose before Start has already set the state, so initialState is
			// skipped then.
			if ( state != State.Invalid )
				return;

			switch ( initialState ) {
				case InitialState.Open:
					forceOpen();
					return;

				default:
					forceClose();
					return;
			}
		}

		void initCurve() {
			switch ( easing ) {
				case Easing.Linear:
					curve = AnimationCurve.Linear( 0, 0, 1, 1 );
					break;

				case Easing.EaseIn:
					curve = AnimationCurveExt.easeIn( 0, 0, 1, 1 );
					break;

				case Easing.EaseOut:
					curve = AnimationCurveExt.easeOut( 0, 0, 1, 1 );
					break;

				case Easing.EaseInOut:
					curve = AnimationCurve.EaseInOut( 0, 0, 1, 1 );
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			// Rate of t per second. For example, speed 2 on a ribbon of length 10 gives 0.2 per
			// second, so a full open or close takes 5 seconds.
			oneOverDuration = speed / ribbon.totalLength;
		}

		void applyCursor( float _t ) {
			LengthInfo li = getLengthInfo();
			// Returns without change for a near-zero-length ribbon, since the cursor is length
			// divided by total.
			if ( li.total <= 1e-06f ) {
				return;
			}
			float length = Math2d.lerp( li.min, li.max, _t );
			// Example: min 3, max 9, _t 0.5 give length 6, which is a cursor of 0.6 on a total of
			// 10.
			actualCursor = length / li.total;
		}

		/// <summary>
		/// Reverse of applyCursor: maps the current cursor back to a 0 to 1 position inside min to
		/// max. Mathf.InverseLerp clamps the result and returns 0 when min equals max.
		/// </summary>
		float inverseComputeCursor() {
			LengthInfo li = getLengthInfo();
			float len = li.total * actualCursor;
			return Mathf.InverseLerp( li.min, li.max, len );
		}

		public void trigger() {
			if ( triggerOnce && triggered ) {
				return;
			}

			triggered = true;

			// Captured before goToState changes state, so the callback receives the previous
			// state.
			State fromState = state;

			// Reverses direction while keeping t, so a reversal continues from the current point.
			// In the Invalid state, before Start or any force call, this throws.
			switch ( state ) {
				case State.Close:
				case State.Closing:
					goToState( State.Opening );
					notifyStateChange( fromState, state );
					break;

				case State.Open:
				case State.Opening:
					goToState( State.Closing );
					notifyStateChange( fromState, state );
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Unlike trigger, these send no onStateChanged, skip the triggerOnce check and leave
		/// triggered unset.
		/// </summary>
		public void startClosing() {
			switch ( state ) {
				case State.Open:
				case State.Opening:
					goToState( State.Closing );
					break;
			}
		}
		public void startOpening() {
			switch ( state ) {
				case State.Close:
				case State.Closing:
					goToState( State.Opening );
					break;
			}
		}

		//------------------------------------------------------------------
		public void forceClose() {
			goToState( State.Close );
			// Reset so a later Opening starts from the closed end.
			t = 0.0f;
			applyCursor( 0.0f );
		}

		public void forceOpen() {
			goToState( State.Open );
			t = 1.0f;
			applyCursor( 1.0f );
		}

		public void forceTriggered() {
			triggered = true;
		}

		//------------------------------------------------------------------
		protected override void Update() {
			base.dummy_Update();

			switch ( state ) {
				case State.Opening:
				case State.Closing:
					float dt = Time.deltaTime;
					float deltaCursor = ( ( state == State.Opening ) ? dt : -dt ) * oneOverDuration; // ( length distance / total length ) * ( total length / duration ) = sec ^ -1
					t += deltaCursor;
					float curveValue;
					switch ( easing ) {
						case Easing.Linear:
							// Linear uses t directly and never evaluates the curve.
							curveValue = t;
							break;

						case Easing.EaseIn:
						case Easing.EaseOut:
							if ( !mirrored ) {
								curveValue = curve.Evaluate( t );
							}
							else {
								// For one-sided easing, a closing that starts from rest mirrors the
								// curve. The ease then falls at the start of the movement in both directions.
								curveValue = 1.0f - curve.Evaluate( 1.0f - t );
							}
							break;

						case Easing.EaseInOut:
							curveValue = curve.Evaluate( t );
							break;

						default:
							throw new ArgumentOutOfRangeException();
					}
					// Crossing either end snaps to the exact end state, resetting t and the
					// cursor. The callback always reports Closing to Close or Opening to Open.
					if ( curveValue <= 0.0f ) {
						forceClose();
						notifyStateChange( State.Closing, State.Close );
					}
					else if ( curveValue >= 1.0f ) {
						forceOpen();
						notifyStateChange( State.Opening, State.Open );
					}
					else {
						applyCursor( curveValue );
					}
					break;

				case State.Close:
				case State.Open:
					break;

				default:
					// Reached only in Invalid, which means Start has not run.
					throw new ArgumentOutOfRangeException();
			}
		}

		void notifyStateChange( State _fromState, State _toState ) {
			if ( onStateChanged != null ) {
				onStateChanged( _fromState, _toState );
			}
		}

	}
}
