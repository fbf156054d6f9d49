/*
 * Lights a firefly when a YapStim reaches its Exit state. The state setter flips lightOn on both
 * animators, picks a random lit duration and plays the firefly yap feedback. Each Update adds the
 * frame time and switches back to Off once that duration has passed.
 */
using UnityEngine;
using System;

namespace ZaltaTia.Seasons
{
	public abstract class FireflyController : BaseMonoBehaviour, IEventListener<YapStim>
	{
		public Light2D light2d;
		public Animator animator;
		public Animator animatorLight;

		public float timeOnMin		= 3f;
		public float timeOnMax		= 4f;

		public float lightScale		= 1.0f;

		public enum State
		{
			Off,
			On
		}

		State		currentState		= State.Off;
		/// <summary>
		/// Returns early when the value is unchanged, so a new stim while On neither restarts the
		/// timer nor replays the feedback.
		/// </summary>
		private State state
		{
			get
			{
				return currentState;
			}
			set{
				if (value == currentState) {
					return;
				}
				switch (value) {
					case State.Off:
						animator.SetBool(LightBools.lightOn, false);
						animatorLight.SetBool(LightBools.lightOn, false);
						break;
					case State.On:						
						animator.SetBool(LightBools.lightOn, true);
						animatorLight.SetBool(LightBools.lightOn, true);
						// Random.value lies in [0, 1]; with the defaults, a draw of 0.5 gives 3.5
						// seconds of light.
						timeOn			= Mathf.Lerp(timeOnMin, timeOnMax, UnityEngine.Random.value);
						Manager.feedback.play(Feedback.bank.firefly.yap, transform.position, this, null);
						break;
					default:
						break;
				}
				timeInState			= 0;
				currentState		= value;
			}
		}
		float timeInState	= 0;
		float timeOn		= 0;
		
		static class LightBools
		{
			/// <summary>
			/// Parameter hash computed once and shared by both animators.
			/// </summary>
			public static readonly int lightOn                  = Animator.StringToHash("lightOn");
		}

		#region Update
		protected override void Update()
		{
			base.dummy_Update();
			updateState();
		}

		void updateState()
		{
			timeInState			+= Time.deltaTime;
			switch (state) {
				case State.Off:
					break;
				case State.On:
					if (timeInState > timeOn) {
						state = State.Off;
					}
					break;
				default:
					break;
			}
		}
		#endregion

		#region Stim

		void IEventListener<YapStim>.onEvent(YapStim _stim)
		{
			if (_stim.state != StimEventState.Exit) {
				return;
			}
			state	= State.On;
		}

		#endregion // Stim
	}
}
