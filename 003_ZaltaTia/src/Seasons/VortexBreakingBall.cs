/*
 * Drives a projectile thrown out of a vortex. expulseFromVortex places it and starts a straight
 * flight, and Update moves it each frame until its lifetime runs out, then destroys the object.
 * Anything that touches it through a trigger is sent a BreakingProjectileEvent, which the bubbles
 * here handle by exploding. A hit does not destroy the ball itself.
 */
using UnityEngine;
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public class BreakingProjectileEvent : EventData
	{}

	public abstract class VortexBreakingBall : BaseMonoBehaviour,
        IEventListener<TriggerData>
    {
        #region state enums

        private enum State
        {
            Invalid,
            Expulse,
            Explode,
        }

        #endregion

		#region expulse params

		private struct ExpulseParam
        {
            public Vector2 dir;
            public float timeElapsed;
        }

        #endregion

        #region params

         public float speed = 20f;
         public float maxLifetime = 10f;

         /// <summary>
         /// One event instance is reused for every hit, and its sender is set again before each
         /// send.
         /// </summary>
         private readonly BreakingProjectileEvent evt = new BreakingProjectileEvent();
        
        #endregion

		#region params

		[Header("internal")]
		public StickOnShape stickOnShape;

		#endregion

		#region internal value

		private State state = State.Invalid;
		private ExpulseParam expulseParam;

		#endregion

		#region update method

		private void goToState(State _state)
        {
            if(state == _state)
            {
                return;
            }

			state = _state;

            switch(state)
            {
            case State.Explode:
                gameObject.destroy();
                break;
            }
        }

		#endregion

		#region MonoBehaviour

		protected override void Update()
        {
            base.Update();

			switch(state)
            {
            default:
				break;

			case State.Expulse:
                // Distance per second is speed times the length of dir: with dir (1,0), speed 20
                // and a 0.02 s frame, the ball moves 0.4 units.
                transform.position2d(transform.position2d() + expulseParam.dir * Time.deltaTime * speed);
				expulseParam.timeElapsed += Time.deltaTime;

				if(expulseParam.timeElapsed > maxLifetime)
                {
                    goToState(State.Explode);
                }
                break;
            }
        }

		#endregion

		/// <summary>
		/// Position, direction and timer are reset before goToState, so calling this again while
		/// already flying relaunches the ball even though the state change itself is skipped.
		/// </summary>
		public void expulseFromVortex(Vector2 _from, Vector2 _dir)
        {
			transform.position2d(_from);
			expulseParam.dir = _dir;
			expulseParam.timeElapsed = 0f;
			goToState(State.Expulse);
		}
        
        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            evt.sender = this;
            _data.activator.sendEvent(evt);
        }
    }
}
