/*
 * Runs a bubble with two independent state machines: a move state that eases its position toward
 * an expulsion target or a seed collector, and a body state that tracks whether it is hidden,
 * empty, holding an object or exploding. Awake picks the first body state from startState, and
 * events from wind, projectiles, triggers and seed collectors drive the later changes. When
 * another object touches an empty bubble, the bubble first offers a merge, then a grab. A grabbed
 * object is pulled toward the bubble every frame, is told Grab on capture, and is told Release
 * when the bubble leaves Full. After the explode animation ends, the body returns to Unborn rather
 * than the object being destroyed.
 */
using System;
using UnityEngine;
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
    public abstract class VortexBubble : BaseMonoBehaviour,
        IEventListener<VortexWindStim>,
        IEventListener<BreakingProjectileEvent>,
        IEventListener<TriggerData>,
        IEventListener<SeedCollectorQuery>,
        IEventListener<SeedCollectorEvent>,
        IEventListener<BubbleMergeQuery>
    {
        #region state enums

        private enum MoveState
        {
            Invalid,
            Idle,
            Expulse,
            Collect,
        }

        private enum BodyState
        {
            Invalid,
            Unborn,
            Empty,
            Full,
            Explode,
        }

        /// <summary>
        /// Chosen in the inspector and read once in Awake to pick the first body state.
        /// </summary>
        public enum StartState
        {
			SpawnedByVortex,
            EmptyInWorld,
            FullInWorld
        }

        #endregion

        #region params

        [Serializable]
        public class VortexParams
        {
			public float windExpulseSpeed = 10f;
        }

        [Serializable]
        public class AnimParams
        {
            public static readonly int growHash = Animator.StringToHash("grow");
            public static readonly int explodeHash = Animator.StringToHash("explode");

            public Animator animator;

            public void triggerGrow()
            {
                animator.SetTrigger(growHash);
            }

			public void triggerExplode()
            {
                animator.SetTrigger(explodeHash);
            }
        }

        #endregion

		#region params struct

		private struct ExpulseParam
		{
			public Vector2 from;
			public Vector2 to;
		}

		private struct FullParam
		{
			public GameObject objectInside;
		}

        private struct CollectParam
        {
            public SeedCollectorEvent evt;
        }

		#endregion

		#region params

		public StartState startState;
        public GameObject startObjectInside;

		public VortexParams vortexParams;

		[Header("internal")]
		public AnimParams animParams;

		#endregion

		#region params

		public StickOnShape stickOnShape;

		#endregion

		#region internal value

        private float speed;
        private float targetSpeed;

        private MoveState moveState = MoveState.Invalid;
        private ExpulseParam expulseParam;

        private BodyState bodyState = BodyState.Invalid;
        private FullParam fullParam;
        private CollectParam collectParam;

        #endregion

        #region move update

        /// <summary>
        /// Entry actions run only on a real change; Idle is the only move state that has one, and
        /// it stops the speed.
        /// </summary>
        private void goToMoveState(MoveState _moveState)
        {
            if(moveState == _moveState)
            {
                return;
            }

            moveState = _moveState;

            switch(moveState)
            {
            case MoveState.Idle:
                targetSpeed = 0f;
                speed = 0f;
                break;
            }
        }
        #endregion

        #region body update

        /// <summary>
        /// Exit actions of the old state run before entry actions of the new one. Leaving Full
        /// tells a contained object that still exists to Release and always clears the reference,
        /// so every path out of Full, including an explosion, frees the object.
        /// </summary>
        private void goToBodyState(BodyState _bodyState)
        {
            if(bodyState == _bodyState)
            {
                return;
            }

            BodyState oldBodyState = bodyState;
            bodyState = _bodyState;

            switch(oldBodyState)
            {
            case BodyState.Full:
                if(fullParam.objectInside)
                {
                    BubbleEvent e = new BubbleEvent();
                    e.sender = this;
                    e.state = BubbleEvent.State.Release;
                    fullParam.objectInside.sendEvent(e);
                }
                fullParam.objectInside = null;
                break;

            default:
                break;
            }

            switch(bodyState)
            {
            case BodyState.Unborn:
                animParams.animator.gameObject.SetActive(false);
                break;
            case BodyState.Empty:
                animParams.animator.gameObject.SetActive(true);
                // Grow plays only when the bubble appears from Unborn, not when it returns to
                // Empty from Full.
                if(oldBodyState == BodyState.Unborn)
                {
                    animParams.triggerGrow();
                }
                break;

            case BodyState.Explode:
                animParams.triggerExplode();
                break;

            default:
                break;
            }
        }

        #endregion

        #region MonoBehaviour

        protected override void Awake()
        {
			base.Awake();

			// moveState stays Invalid after each listed start state, and Update treats that like
			// Idle until an event starts a movement.
			switch(startState)
            {
			case StartState.SpawnedByVortex:
				goToBodyState(BodyState.Unborn);
                break;

            case StartState.EmptyInWorld:
                goToBodyState(BodyState.Empty);
                break;

            case StartState.FullInWorld:
                // The object is stored before entering Full and then told Grab, the same steps a
                // trigger grab takes.
                fullParam.objectInside = startObjectInside;
                goToBodyState(BodyState.Full);
                sendEvent(startObjectInside);
                break;
            
            default:
				goToMoveState(MoveState.Idle);
                break;
            }
        }

        protected override void Update()
        {
            base.Update();

			float dt = Time.deltaTime;

            // Eases speed toward targetSpeed by a frame-rate scaled fraction: at 60 fps, dt*60 is
            // 1, so 10% of the gap is closed per frame, and the clamp keeps a long frame from
            // overshooting.
            speed += (targetSpeed - speed) * Mathf.Clamp01(0.1f * dt * 60f);
			
            switch(moveState)
            {
            default:
                break;

            case MoveState.Expulse:
                {
					Vector2 pos = transform.position2d();
                    Vector2 to = expulseParam.to;
                    
                    Vector2 delta = to - pos;
                    
                    // Covers 5% of the remaining distance per 60 fps frame, so the approach slows
                    // near the target: from 10 units away, the first frame moves 0.5.
                    pos += delta * Mathf.Clamp01(0.05f * dt * 60f);

                    transform.position2d(pos);
                    
                    // arrived
                    if(pos.approx(to, 0.1f))
                    {
                        goToMoveState(MoveState.Idle);
                    }
                }
                break;

            case MoveState.Collect:
                {
                    Vector2 pos = transform.position2d();
                    // The collector's transform is read every frame, so the bubble follows it if
                    // it moves; at 1% per frame this approach is slower than the expulsion.
                    Vector2 to = collectParam.evt.collecTransform.position2d();

                    Vector2 delta = to - pos;

                    pos += delta * Mathf.Clamp01(0.01f * dt * 60f);

                    transform.position2d(pos);

                    // arrived
                    if(pos.approx(to, 0.1f))
                    {
                        goToMoveState(MoveState.Idle);
                    }
                }
                break;
            }

            switch(bodyState)
            {
            default:
                break;

            case BodyState.Explode:
                {
                    // Waits until layer 0 is out of any transition and a non-looping clip has
                    // played past its end before hiding the bubble; a looping clip would leave it
                    // in Explode.
                    AnimatorStateInfo stateInfo = animParams.animator.GetCurrentAnimatorStateInfo(0);

                    if(!animParams.animator.IsInTransition(0) &&
                        !stateInfo.loop &&
                        stateInfo.normalizedTime > 1f)
                    {
                        goToBodyState(BodyState.Unborn);
                    }
                }
                break;

            case BodyState.Full:

                // A destroyed contained object compares as false in Unity, so the bubble falls
                // back to Empty, and this break leaves the switch.
                if(!fullParam.objectInside)
                {
                    goToBodyState(BodyState.Empty);
                    break;
                }

                {    
                    // Moves the contained object, not the bubble, 10% of the way to the bubble's
                    // centre per 60 fps frame.
                    Vector2 pos = fullParam.objectInside.transform.position2d();
                    Vector2 to = transform.position2d();
                    
                    Vector2 delta = to - pos;
                    
                    pos += delta * Mathf.Clamp01(0.1f * dt * 60f);

                    fullParam.objectInside.transform.position2d(pos);
                }

                break;
            }
        }

        #endregion

        /// <summary>
        /// Entering Empty here plays grow when the bubble was Unborn. The movement starts from the
        /// current transform position toward _to, with both speeds set at once.
        /// </summary>
        public void expulseFromVortex(Vector2 _from, Vector2 _to)
        {
            goToBodyState(BodyState.Empty);

            expulseParam.from = transform.position2d();
            expulseParam.to = _to;
            goToMoveState(MoveState.Expulse);
			targetSpeed = 10f;
			speed = 10f;
        }

        #region events

        void IEventListener<VortexWindStim>.onEvent(VortexWindStim _data)
        {
            // Wind is ignored while the bubble is being collected, so it cannot pull the bubble
            // away from the collector.
            if(moveState == MoveState.Collect)
            {
                return;
            }

            switch(_data.state)
            {
            // Only leaving the wind starts an expulsion toward its targetPos. Only targetSpeed is
            // set here, so speed ramps up through Update.
            case StimEventState.Exit:
                expulseParam.from = transform.position2d();
                expulseParam.to = _data.targetPos;
				goToMoveState(MoveState.Expulse);
                targetSpeed = 10f;
                break;

            default:
                break;
            }
        }

        void IEventListener<BreakingProjectileEvent>.onEvent(BreakingProjectileEvent _data)
        {
            if(bodyState == BodyState.Explode)
            {
                return;
            }

            // If the bubble was Full, the exit step in goToBodyState releases the contained object
            // before the explosion plays.
            goToBodyState(BodyState.Explode);
        }

        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            // Contact from the bubble's own object is ignored, and only an empty bubble reacts to
            // contact.
            if(_data.activator == this.gameObject)
            {
                return;
            }
            
            if(bodyState != BodyState.Empty)
            {
                return;
            }

            {
                // acceptQuery is read right after sendEvent returns, so a listener on the
                // activator has to set it during that call. An accepted merge explodes this
                // bubble, and the grab is never tried.
                BubbleMergeQuery evt = new BubbleMergeQuery();
                evt.acceptQuery = false;
                evt.sender = this;
                _data.activator.sendEvent(evt);

                if(evt.acceptQuery)
                {
                    goToBodyState(BodyState.Explode);
                    return;
                }
            }

            {
                // Reached only when no merge was accepted; an activator that accepts becomes the
                // contained object and is told Grab.
                BubbleGrabQuery evt = new BubbleGrabQuery();
                evt.acceptQuery = false;
                evt.sender = this;
                _data.activator.sendEvent(evt);

                if(evt.acceptQuery)
                {
                    fullParam.objectInside = _data.activator;
                    goToBodyState(BodyState.Full);

                    sendEvent(_data.activator);
                }
            }
        }

        private void sendEvent(GameObject _target)
        {
            BubbleEvent bubbleEvt = new BubbleEvent();
            bubbleEvt.state = BubbleEvent.State.Grab;
            bubbleEvt.sender = this;
            _target.sendEvent(bubbleEvt);
        }

        void IEventListener<SeedCollectorQuery>.onEvent(SeedCollectorQuery _data)
        {
            if(bodyState != BodyState.Full)
            {
                return;
            }

            // Passes the query on to the contained object only while the bubble is Full and that
            // object still exists.
            if(!fullParam.objectInside)
            {
                return;
            }

            _data.transmitQuery(fullParam.objectInside);
        }

        void IEventListener<SeedCollectorEvent>.onEvent(SeedCollectorEvent _data)
        {
            switch(_data.state)
            {
            // Start does not check the body state; it stores the event so Update can read the
            // collector's transform.
            case SeedCollectorEvent.State.Start:
                collectParam.evt = _data;
                goToMoveState(MoveState.Collect);
                break;

            case SeedCollectorEvent.State.End:
                // The contained object is handed the End event and the reference is cleared first,
                // so the Full exit step in goToBodyState sends no Release.
                if(fullParam.objectInside)
                {
                    fullParam.objectInside.sendEvent(_data);
                    fullParam.objectInside = null;
                }
                goToBodyState(BodyState.Explode);
                break;
                
            default:
                break;
            }
        }

        void IEventListener<BubbleMergeQuery>.onEvent(BubbleMergeQuery _data)
        {
            // Accepts a merge unless already exploding; otherwise acceptQuery keeps the value the
            // sender set, which is false in the trigger handler above.
            if(bodyState != BodyState.Explode)
            {
                _data.acceptQuery = true;
            }
        }

        #endregion
    }
}
