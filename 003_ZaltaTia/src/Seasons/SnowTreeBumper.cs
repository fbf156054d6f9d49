/*
 * Drives a bumper that a liana links to a snowtree, and animates the liana's light and inflation
 * with coroutines. goToLianaState runs at most one coroutine at a time: each change stops the
 * current one, and some changes also switch the bumper between activated (bounce trigger on) and
 * deactivated. The snowtree reports fills and empties through the internal callbacks. A fill sends
 * light along the liana to the bumper, which then waits for a bounce. A bounce sends light back
 * and asks the snowtree to expulse, and the liana returns to idle off. Activation queries pass
 * local checks, then go to the snowtree.
 */
using System;
using System.Collections;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;
using UnityEngine;
using UnityEngine.UI;

namespace ZaltaTia.Seasons
{
	public abstract class SnowTreeBumper : BaseMonoBehaviour, IEventListener<BounceEvent>, IEventListener<FogBlockEvent>, IActivableGpe
	{
		[Header("LD")]
		public Snowtree snowtree;

		public float delayExpulse = 0.3f;

		public float angleDegree = 30f;

		public float spreadToSnowtreeSpeed = 10f;

		public float spreadToBumperSpeed = 6f;

		[Header("internal")]
		public BounceTrigger bounceTrigger;

		public Transform bumperTransform;

		public Animator animator;

		public SnowtreeLianaProperty lianaProperty;

		public FeedbackPlayer feedbackPlayer;

		private SnowTreeBumper.BumperState bumperState;

		private SnowTreeBumper.LianaState lianaState;

		private Coroutine lianaCoroutine;

		public RectTransform movingEmiterRect;

		/// <summary>
		/// Only an actual change does anything. The field starts at Invalid, so the first
		/// Deactivated call made from Start still disables the trigger.
		/// </summary>
		private void goToBumperState(SnowTreeBumper.BumperState _state)
		{
			if (_state == this.bumperState)
			{
				return;
			}
			this.bumperState = _state;
			SnowTreeBumper.BumperState bumperState = _state;
			if (bumperState != SnowTreeBumper.BumperState.Activated)
			{
				if (bumperState == SnowTreeBumper.BumperState.Deactivated)
				{
					this.bounceTrigger.enabled = false;
				}
			}
			else
			{
				this.animator.Play("activating");
				this.bounceTrigger.enabled = true;
			}
		}

		/// <summary>
		/// Bounces reach this in any state, but the bump animation plays only while the bumper is
		/// armed.
		/// </summary>
		private void makeBumperBump()
		{
			if (this.bumperState != SnowTreeBumper.BumperState.Activated)
			{
				return;
			}
			this.animator.Play("bump activated");
		}

		private void stopLianaCoroutine()
		{
			if (this.lianaCoroutine == null)
			{
				return;
			}
			base.StopCoroutine(this.lianaCoroutine);
			this.lianaCoroutine = null;
		}

		/// <summary>
		/// Each change cancels the running liana coroutine before starting the next one. IdleOff
		/// and SpreadingToSnowtree disarm the bumper. IdleWaitingBump arms it. SpreadingToBumper
		/// leaves the bumper as it is until the spread finishes.
		/// </summary>
		private void goToLianaState(SnowTreeBumper.LianaState _state)
		{
			if (_state == this.lianaState)
			{
				return;
			}
			this.lianaState = _state;
			this.stopLianaCoroutine();
			switch (_state)
			{
			case SnowTreeBumper.LianaState.IdleOff:
				this.goToBumperState(SnowTreeBumper.BumperState.Deactivated);
				this.lianaCoroutine = base.StartCoroutine(this.idleOff());
				break;
			case SnowTreeBumper.LianaState.SpreadingToBumper:
				this.lianaCoroutine = base.StartCoroutine(this.spreadToBumper());
				break;
			case SnowTreeBumper.LianaState.IdleWaitingBump:
				this.goToBumperState(SnowTreeBumper.BumperState.Activated);
				this.lianaCoroutine = base.StartCoroutine(this.idleWaitingBump());
				break;
			case SnowTreeBumper.LianaState.SpreadingToSnowtree:
				this.goToBumperState(SnowTreeBumper.BumperState.Deactivated);
				this.lianaCoroutine = base.StartCoroutine(this.spreadToSnowtree());
				break;
			}
		}

		/// <summary>
		/// Loops until another state change stops it. The whole liana is lit and nothing is
		/// inflated.
		/// </summary>
		private IEnumerator idleWaitingBump()
		{
			this.lianaProperty.inflateFactor = 0f;
			this.lianaProperty.distanceMinLight = 0f;
			this.lianaProperty.distanceMaxLight = this.lianaProperty.ribbon.totalLength;
			this.lianaProperty.distanceMinInflate = 0f;
			this.lianaProperty.distanceMaxInflate = 0f;
			for (;;)
			{
				// Maps the sine to 0..1, then to a light target between 0.5 and 1. For example,
				// sine 0 gives t 0.5 and a target of 0.75, so the light pulses rather than
				// blinking.
				float t = (Mathf.Sin(Time.realtimeSinceStartup) + 1f) * 0.5f;
				float lightTarget = Mathf.Lerp(0.5f, 1f, t);
				this.lianaProperty.lightFactor = Math2d.interpolateTo(this.lianaProperty.lightFactor, lightTarget, Time.deltaTime, 3f);
				this.lianaProperty.applyProperty();
				yield return Wait.forNextFrame;
			}
		}

		/// <summary>
		/// Fades light and inflation toward zero. It ends by itself once both are within 1e-6 of
		/// zero, and then clears its own handle.
		/// </summary>
		private IEnumerator idleOff()
		{
			bool done = false;
			float dt;
			while (!done)
			{
				dt = Time.deltaTime;
				this.lianaProperty.lightFactor = Math2d.interpolateTo(this.lianaProperty.lightFactor, 0f, dt, 1f);
				this.lianaProperty.inflateFactor = Math2d.interpolateTo(this.lianaProperty.inflateFactor, 0f, dt, 1f);
				this.lianaProperty.applyProperty();
				done = (this.lianaProperty.lightFactor.approx(0f, 1E-06f) && this.lianaProperty.inflateFactor.approx(0f, 1E-06f));
				yield return Wait.forNextFrame;
			}
			this.lianaCoroutine = null;
			yield break;
		}

		/// <summary>
		/// Runs the lit and inflated front backward from the bumper end (distance totalLength) to
		/// 0, the reverse of spreadToBumper.
		/// </summary>
		private IEnumerator spreadToSnowtree()
		{
			float distMax = this.lianaProperty.ribbon.totalLength;
			this.lianaProperty.inflateFactor = 0f;
			this.lianaProperty.distanceMinLight = 0f;
			this.lianaProperty.distanceMaxLight = distMax;
			this.lianaProperty.distanceMinInflate = 0f;
			this.lianaProperty.distanceMaxInflate = 0f;
			this.feedbackPlayer.play(Feedback.bank.liana.inflateBackward);
			float spreadTime = Math2d.moveDuration(this.lianaProperty.ribbon.totalLength, this.spreadToSnowtreeSpeed);
			float elapsedTime = 0f;
			while (elapsedTime <= spreadTime)
			{
				float t = MathfExt.smooth(Mathf.Clamp01(elapsedTime / spreadTime));
				float dt = Time.deltaTime;
				this.lianaProperty.lightFactor = Math2d.interpolateTo(this.lianaProperty.lightFactor, 1f, dt, 4f);
				// The distance falls as t rises. With totalLength 10 and t 0.5, dist is 5, so the
				// inflated band covers 3..5 and the light covers 0..5.
				float dist = Mathf.Lerp(0f, distMax, 1f - t);
				// The bulge is targeted only while at least 2 units of liana remain behind the
				// front. Near the end it deflates toward 0.
				float inflateTarget = (dist >= 2f) ? 0.19f : 0f;
				this.lianaProperty.inflateFactor = Math2d.interpolateTo(this.lianaProperty.inflateFactor, inflateTarget, dt, 6f);
				this.lianaProperty.distanceMaxLight = dist;
				this.lianaProperty.distanceMinLight = 0f;
				this.lianaProperty.distanceMinInflate = dist - 2f;
				this.lianaProperty.distanceMaxInflate = dist;
				this.lianaProperty.applyProperty();
				elapsedTime += dt;
				// The moving emitter follows the front along the ribbon each frame.
				this.movingEmiterRect.localPosition = this.lianaProperty.ribbon.getPosAtDistance(dist);
				yield return Wait.forNextFrame;
			}
			this.feedbackPlayer.stop(Feedback.bank.liana.inflateBackward, false);
			// The handle is cleared first so that stopLianaCoroutine, called inside
			// goToLianaState, does not stop this coroutine before tryExpulse runs.
			this.lianaCoroutine = null;
			this.goToLianaState(SnowTreeBumper.LianaState.IdleOff);
			this.snowtree.tryExpulse();
			yield break;
		}

		/// <summary>
		/// Starts with the liana dark and grows the lit front from 0 to totalLength.
		/// </summary>
		private IEnumerator spreadToBumper()
		{
			this.lianaProperty.lightFactor = 0f;
			this.lianaProperty.inflateFactor = 0f;
			this.lianaProperty.distanceMinLight = 0f;
			this.lianaProperty.distanceMaxLight = 0f;
			this.lianaProperty.distanceMinInflate = 0f;
			this.lianaProperty.distanceMaxInflate = 0f;
			this.feedbackPlayer.play(Feedback.bank.liana.inflateForward);
			float spreadTime = Math2d.moveDuration(this.lianaProperty.ribbon.totalLength, this.spreadToBumperSpeed);
			float elapsedTime = 0f;
			while (elapsedTime <= spreadTime)
			{
				float t = MathfExt.smooth(Mathf.Clamp01(elapsedTime / spreadTime));
				float dt = Time.deltaTime;
				this.lianaProperty.lightFactor = Math2d.interpolateTo(this.lianaProperty.lightFactor, 1f, dt, 4f);
				// The length is re-read every frame, so the front keeps up if the ribbon length
				// changes during the spread.
				float distMax = this.lianaProperty.ribbon.totalLength;
				float dist = Mathf.Lerp(0f, distMax, t);
				// Inflation targets 0.15 until the front is within 2 units of the end. For
				// example, at length 10 and dist 8.5, the remaining 1.5 gives a target of 0.
				float inflateTarget = (distMax - dist >= 2f) ? 0.15f : 0f;
				this.lianaProperty.inflateFactor = Math2d.interpolateTo(this.lianaProperty.inflateFactor, inflateTarget, dt, 6f);
				this.lianaProperty.distanceMaxLight = dist;
				this.lianaProperty.distanceMaxInflate = dist;
				this.lianaProperty.distanceMinInflate = dist - 2f;
				this.lianaProperty.applyProperty();
				elapsedTime += dt;
				this.movingEmiterRect.localPosition = this.lianaProperty.ribbon.getPosAtDistance(dist);
				yield return Wait.forNextFrame;
			}
			this.feedbackPlayer.stop(Feedback.bank.liana.inflateForward, false);
			// Clears the handle before the state change, for the same reason as in
			// spreadToSnowtree.
			this.lianaCoroutine = null;
			this.goToLianaState(SnowTreeBumper.LianaState.IdleWaitingBump);
			yield break;
		}

		/// <summary>
		/// Registers itself on the snowtree so the snowtree's state callbacks reach this bumper.
		/// </summary>
		protected override void Awake()
		{
			this.dummy_Awake();
			if (this.snowtree)
			{
				this.snowtree.bumper = this;
			}
		}

		protected override void Start()
		{
			this.dummy_Start();
			this.goToLianaState(SnowTreeBumper.LianaState.IdleOff);
		}

		/// <summary>
		/// A bounce always triggers the bump animation. Only a bounce while waiting sends the liana
		/// back toward the snowtree.
		/// </summary>
		void IEventListener<BounceEvent>.onEvent(BounceEvent _data)
		{
			this.makeBumperBump();
			if (this.lianaState != SnowTreeBumper.LianaState.IdleWaitingBump)
			{
				return;
			}
			this.goToLianaState(SnowTreeBumper.LianaState.SpreadingToSnowtree);
		}

		private bool isInFog
		{
			get;
			set;
		}

		void IEventListener<FogBlockEvent>.onEvent(FogBlockEvent _data)
		{
			this.isInFog = _data.inFog;
		}

		/// <summary>
		/// An instant fill skips the spreading animation and arms the bumper at once.
		/// </summary>
		internal void onSnowtreeInstantFillState()
		{
			this.goToLianaState(SnowTreeBumper.LianaState.IdleWaitingBump);
		}

		/// <summary>
		/// An empty tree turns the liana off only if it was waiting for a bump. A fill starts
		/// spreading only from idle off, so repeated fills during a spread or wait do nothing.
		/// </summary>
		internal void onSnowtreeStateChanged(bool _empty)
		{
			if (_empty)
			{
				if (this.lianaState != SnowTreeBumper.LianaState.IdleWaitingBump)
				{
					return;
				}
				this.animator.Play("disactivating");
				this.goToLianaState(SnowTreeBumper.LianaState.IdleOff);
			}
			else
			{
				if (this.lianaState != SnowTreeBumper.LianaState.IdleOff)
				{
					return;
				}
				this.goToLianaState(SnowTreeBumper.LianaState.SpreadingToBumper);
			}
		}

		/// <summary>
		/// Refuses while in fog, while the bumper is disarmed, or while the snowtree is visible in
		/// the current camera rect. Otherwise the snowtree decides.
		/// </summary>
		ActivableGpeQueryResult IActivableGpe.queryActivation()
		{
			if (this.isInFog)
			{
				return ActivableGpeQueryResult.Discard;
			}
			if (this.bumperState != SnowTreeBumper.BumperState.Activated)
			{
				return ActivableGpeQueryResult.Discard;
			}
			if (this.snowtree.activatorReceiver.isVisibleOnCamera(Manager.camera.currentRect))
			{
				return ActivableGpeQueryResult.Discard;
			}
			return ((IActivableGpe)this.snowtree).queryActivation();
		}

		/// <summary>
		/// Turns the liana off first, if it was waiting, then lets the snowtree handle the
		/// activation and its done callback.
		/// </summary>
		void IActivableGpe.onActivation(GpeActivator _activator, Action _activationDoneCallback)
		{
			this.onSnowtreeStateChanged(true);
			((IActivableGpe)this.snowtree).onActivation(_activator, _activationDoneCallback);
		}

		bool IActivableGpe.shouldCancelActivation(GpeActivator _activator)
		{
			return false;
		}

		private enum BumperState
		{
			Invalid,
			Activated,
			Deactivated
		}

		/// <summary>
		/// The underlying value 0 is Invalid, so a fresh component never matches the first
		/// requested state.
		/// </summary>
		private enum LianaState
		{
			Invalid,
			IdleOff,
			IdleWaitingBump,
			SpreadingToBumper,
			SpreadingToSnowtree,
			CancelWaitingBump
		}
	}
}
