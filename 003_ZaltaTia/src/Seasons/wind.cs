/*
 * Drives a wind effect from a single power value between 0 and 1. Power sets the UV scroll speed,
 * each slice's colour, the wind mask strength and the idle feedback loops. The source of power
 * depends on powerControlMode: the season mask with one-second fades on season transitions, a
 * controller cursor that can be smoothed toward a target, or animated properties. An optional
 * curve multiplies the result. When animateLenCursor or useBlocker is set, a small state machine
 * grows the spline's lengthCursor toward full length or toward the nearest active blocker, and
 * notifies that blocker when the wind reaches it or pulls back from it.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Swing.Geometry;
using ZaltaTia;
using Swing;

namespace ZaltaTia.Seasons
{
	using Ribbon = Swing.Geometry.Ribbon;
	using RibbonRenderer = Swing.Geometry.RibbonRenderer;

	[ExecuteInEditMode]
	public abstract class Wind : BaseMonoBehaviour, ISeasonTransitionStartListener, ISeasonTransitionEndListener
	{
		[Serializable]
		public struct BlockerInfo
		{
			[Interface(typeof(IWindBlocker))] 	public MonoBehaviour[]	blockers;
			[Tooltip("the id of this blocker user to identifiate himself to allow blocker to identifiate the number of different wind pushing it")]
			public int								id;
			public float							replayLastBlockerArrivalCursor; // the cursor value of the wind when the player arrive in the replay state. This is used to resume the blocker replay whenever it's needed
			public IWindBlocker						blocker {get; private set;}
			public float	blockingDistance {get; private set;}
			public float	blockingCursor {get; private set;}
			public IWindBlocker						blockerPrev {get; private set;}
			public float	blockingDistancePrev {get; private set;}
			public float	blockingCursorPrev {get; private set;}
			
			private Ribbon ribbon;

			/// <summary>
			/// Must be called before update, because the scan reads ribbon. The previous values
			/// start equal to the current ones, so the first update sees no change.
			/// </summary>
			public void				init(Ribbon _ribbon)
			{
				ribbon = _ribbon;
				
				updateNearestBlocker();
				
				blockerPrev = blocker;
				blockingDistancePrev = blockingDistance;
				blockingCursorPrev = blockingCursor;
			}

			/// <summary>
			/// Copies the current values into the previous ones, then rescans only when the current
			/// blocker has stopped blocking. With no current blocker, the values from the last scan
			/// are kept.
			/// </summary>
			public void				update()
			{
				blockerPrev = blocker;
				blockingDistancePrev = blockingDistance;
				blockingCursorPrev = blockingCursor;
				
				if(blocker != null && !blocker.blocking)
					updateNearestBlocker();
			}
			
			/// <summary>
			/// Resets to no blocker at full length, then, in play mode only, keeps the blocking
			/// entry nearest along the ribbon. Ties keep the earlier array entry.
			/// </summary>
			private void			updateNearestBlocker()
			{
				blocker = null;
				blockingDistance = ribbon.totalLength;
				blockingCursor = 1;
								
				if(!Application.isPlaying)
					return;

				if(blockers.isNullOrEmpty())
					return;
					
				foreach(var curBlocker in blockers)
				{
					IWindBlocker	dude = (IWindBlocker)(object)curBlocker;
					if(dude != null && dude.blocking)
					{
						// The blocker's world position is moved into ribbon space before
						// projecting it, and the projection is then turned into a distance along
						// the ribbon.
						var closestPoint = ribbon.getClosestPoint(ribbon.transform.InverseTransformPoint(dude.blockingPosition));
						var	distance = ribbon.getDistanceAtEdgeT(closestPoint.index, closestPoint.edgeT);
						if(distance < blockingDistance)
						{
							blockingDistance = distance;
							blocker = dude;
						}
					}
				}
				
				// do not set the blockingCursor if their's no need to (useful when we send blocking info through DebugRig)
				if(blocker != null && ribbon.lengthCursor > 0)
				{
					// For example, a blocker 6 units along a 20-unit ribbon gives a cursor of 0.3.
					blockingCursor = blockingDistance / ribbon.totalLength;
				}
			}
		}
		
		[Serializable]
		public class	WindSlice
		{
			public string					name;
			public RibbonRenderer			renderer;
			public float					speedFactor;
			public Color					colorOn = Color.white;
			public Color					colorOff = Color.white;
			/// <summary>
			/// Only caches the colour lerped from off to on; apply pushes it to the renderer.
			/// </summary>
			public float					power { set { color = Color.Lerp(colorOff, colorOn, value); } }
			private Color					color;	// to prevent modifying the renderer material and avoid repetitive craftsReplay log

			public void						apply(Wind _owner)
			{
	 			// For example, speedFactor 2, an owner scroll speed of 3 and a powerSign of -1
	 			// give a scroll of (-6, 0).
	 			renderer.uvScroll   = new Vector2(speedFactor * _owner.uvscrollSpeed, 0f) * _owner.powerSign;
	 			renderer.color      = color;
	 			renderer.updateRegister(true);
	 		}
		}
		
		private enum		AnimCursorState
		{
			/// <summary>
			/// Invalid is the state before Start, which moves to InstantOff only from this state.
			/// </summary>
			Invalid,
			
			Idle,
			InstantOn,
			InstantOff,

			Animating,
		};
				
		public enum 		Type								{ Regular, Spirit, None };
		public enum			PowerControlMode					{ PowerOnSeasonTransitionStart, PowerOnSeasonTransitionEnd, PowerFromController, PowerFromAnimation };

		public Type					type = Type.Regular;
		
		[DependsOn("animateLenCursor")] public float				animateLenCursorSpeed = 70f;
		[FormerlySerializedAs("gameplaySpeed")] [SerializeField] private float	m_gameplaySpeed = 10;
		public SeasonMask			seasonMask = SeasonMask.Autumn;

		public bool					animateLenCursor = false;
		/// <summary>
		/// The length cursor animation runs whenever either flag is set.
		/// </summary>
		private bool				useAnimateLenCursor			{ get { return animateLenCursor || useBlocker; } }
		private AnimCursorState		animCursorState = AnimCursorState.Invalid;
		public bool					canAttractPlayer = false;
		public Ribbon				spline = null;
		public RibbonStimEmitter	stim = null;
		[Tooltip("an helper path associated to this wind that a Gpe can use to fly in this wind. Can be null")]
		public CinematicPath		windFlyHelper = null;
		public float				speedOn;
		public float				speedOff = 0;
		public PowerControlMode		powerControlMode = PowerControlMode.PowerOnSeasonTransitionStart;
		private bool				smoothPowerFromController = false;
		private float				m_powerFromControllerTarget = 0f;
		[Range(0f, 1f), SerializeField] private float m_powerCursor;
		[FormerlySerializedAs("usePowerFactor")] 	   public bool				usePowerCurve = false;
		[FormerlySerializedAs("powerFactor"), DependsOn("usePowerCurve")] public AnimationCurve	powerCurve;
		[DependsOn("usePowerCurve")] public float				powerCurveScale = 1f;
		private float		powerCurveTime = 0f;
		private float		powerCurveScaleInv = 0f;
		
		public bool					useBlocker = false;
		[DependsOn("useBlocker")] public BlockerInfo	blockerInfo;
		
		private float				lengthCursorTarget;
		/// <summary>
		/// For example, speed 10, sign -1 and a controller power of 0.5 give -5. The other modes
		/// ignore the controller value.
		/// </summary>
		public float				gameplaySpeed					{ get { return powerControlMode == PowerControlMode.PowerFromController ? (m_gameplaySpeed * powerSign * powerFromController) : (m_gameplaySpeed * powerSign); } }
		/// <summary>
		/// Reports false during any season transition unless power comes from a controller;
		/// otherwise it is true when power is positive.
		/// </summary>
		public bool					attract							{ get { return powerControlMode != PowerControlMode.PowerFromController && Manager.seasons.isTransitioning ? false : power > 0f; } }
		private float				m_power = 0f;
		/// <summary>
		/// Setting a target only arms smoothing; Update then moves powerFromController toward it.
		/// </summary>
		public float				targetPowerFromController { get { return m_powerFromControllerTarget; } set { smoothPowerFromController = true; m_powerFromControllerTarget = value; } }
		/// <summary>
		/// Backed by the serialized m_powerCursor. Writing it recomputes power immediately.
		/// </summary>
		public float 				powerFromController { get { return m_powerCursor; } set { m_powerCursor = value; applyPower(); } }

		private float				m_powerSign = 1f;

		public WindSlice[]			windSlices = null;

		[FormerlySerializedAs("windArea")] public WindMaskModifier	windMask = null;
		[FormerlySerializedAs("windAreaMinMaxPower")] public Vector2	windAreaMinMaxPower = new Vector2(0, 1);
		
		private float				uvscrollSpeed { get; set; }
		public float 				powerSign 
		{ 
			get { return m_powerSign; } 
			// Mathf.Sign returns 1 for zero, so the stored sign is always 1 or -1.
			set { m_powerSign = Mathf.Sign(value); }
		}
		
		public float 				power
		{
			get { return m_power; }
			private set
			{
				if(useAnimateLenCursor)
				{
					// Crossing the 0.001 threshold in either direction restarts the Animating
					// state. Changes on the same side of the threshold leave the cursor state
					// alone.
					if((m_power < 0.001f && value >= 0.001f) || (value < 0.001f && m_power >= 0.001f))
					{
						goToAnimCursorState(AnimCursorState.Animating);
					}
				}

				m_power = value;
				
				uvscrollSpeed = Mathf.Lerp(speedOff, speedOn, value);
				foreach(var windSlice in windSlices)
				{
					windSlice.power = value;
					windSlice.apply(this);
				}
				
				if(windMask)
					windMask.power = Mathf.Lerp(windAreaMinMaxPower.x, windAreaMinMaxPower.y, value);
					
				// Below 0.1 power the inactive idle loop plays; otherwise the active one does.
				// This only happens in play mode and with both a player and a bank assigned.
				if(feedbackPlayer != null && bank != null && Application.isPlaying)
				{
					if(m_power < 0.1f)
					{
						feedbackPlayer.stop(bank.idleActive);
						if(bank.idleInactive != null)
							feedbackPlayer.play(bank.idleInactive);
					}
					else
					{
						feedbackPlayer.stop(bank.idleInactive);
						if(bank.idleActive != null)
							feedbackPlayer.play(bank.idleActive);
					}
				}
			}
		}
		
		public	FeedbackPlayer					feedbackPlayer;
		public	WindFeedbackBank				bank;
		
		protected override void OnDidApplyAnimationProperties()
		{
			base.OnDidApplyAnimationProperties();
			
			// Only the animation mode recomputes power after animated properties have been
			// written.
			if(powerControlMode != PowerControlMode.PowerFromAnimation)
				return;
				
			applyPower();
		}

		protected override void Start()
		{
			base.Start();

			// The cursor starts collapsed only on the first Start, while the state is still
			// Invalid.
			if(useAnimateLenCursor && animCursorState == AnimCursorState.Invalid)
			{
				goToAnimCursorState(AnimCursorState.InstantOff);
			}

			if(useBlocker)
			{
				// The blocker scan needs the spline before the first power update can compute a
				// target.
				blockerInfo.init(spline);
			}

			applyPower();
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			// The curve advances by deltaTime divided by powerCurveScale, so a scale of 2 takes
			// twice as long to play through.
			powerCurveScaleInv = 1f / powerCurveScale;
			registerCallback();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			unregisterCallback();
		}

		protected override void Update()
		{
			base.Update();
			
			if(smoothPowerFromController)
			{
				// Each frame closes 3 × deltaTime of the remaining gap and snaps once within 0.01.
				// At 60 fps, going from 0 toward 1 first gives 0.05.
				if(targetPowerFromController.approx(powerFromController, 0.01f))
				{
					smoothPowerFromController = false;
					powerFromController = targetPowerFromController;
				}
				else
				{
					powerFromController = Mathf.Lerp(powerFromController, targetPowerFromController, Time.deltaTime * 3f);
				}
			}

			if(usePowerCurve)
			{
				// With a curve, power is recomputed every frame, whatever the mode.
				powerCurveTime += Time.deltaTime * powerCurveScaleInv;
				applyPower();
			}
			
			if(useAnimateLenCursor)
			{
				updateAnimCursor();
			}
		}

		/// <summary>
		/// Does nothing for the current state or outside play mode. The state is assigned before
		/// the switch so that nested transitions to Idle pass the equality check.
		/// </summary>
		private void		goToAnimCursorState(AnimCursorState _animCursorState)
		{
			if(_animCursorState == animCursorState)
				return;

			if(!Application.isPlaying)
				return;
		
			animCursorState = _animCursorState;

			switch(_animCursorState)
			{
				case AnimCursorState.InstantOff:
				{
					// Collapses the visible length to 0.1 world units. On a 20-unit spline that is
					// a cursor of 0.005.
					spline.lengthCursor = 0.1f / spline.totalLength;
					break;
				}

				case AnimCursorState.InstantOn:
				{
					updateLenCursorTarget();
					spline.lengthCursor = lengthCursorTarget;
					goToAnimCursorState(AnimCursorState.Idle);
					break;
				}

				case AnimCursorState.Animating:
				{
					updateStim();
					updateLenCursorTarget();
					// If a blocker is now closer than the current tip, the cursor snaps back to
					// it. With a blocker, that blocker is notified of the exit and the state
					// settles to Idle; otherwise updateAnimCursor carries on from here.
					if(spline.lengthCursor > lengthCursorTarget)
					{
						spline.lengthCursor = lengthCursorTarget;
						if(useBlocker && blockerInfo.blocker != null)
						{
							blockerInfo.blocker.onWindExitBlocker(this);
							goToAnimCursorState(AnimCursorState.Idle);
						}
					}
					break;
				}
				
				case AnimCursorState.Idle:
				{
					updateStim();
					break;
				}
			}
		}

		private void		updateStim()
		{
			if(stim)
				stim.onSplineUpdate(SplineUpdateType.ForceUpdate);
		}
		
		private void		updateAnimCursor()
		{
			switch(animCursorState)
			{
				case AnimCursorState.Animating:
				{
					updateLenCursorTarget();
					float totalLen = spline.totalLength;	
					float cursor = spline.lengthCursor * totalLen;	
					float cursorTarget = lengthCursorTarget * totalLen;
					
					// Moves the tip at animateLenCursorSpeed world units per second in length
					// space. The true branch is treated as arrival at the target.
					if(Math2d.interpolateConstantTo(cursor, cursorTarget, Time.deltaTime, animateLenCursorSpeed, out cursor))
					{
						spline.lengthCursor = cursor / totalLen;
						if(useBlocker && blockerInfo.blocker != null && blockerInfo.blocker != null)
						{
							blockerInfo.blocker.onWindEnterBlocker(this);
						}
						goToAnimCursorState(AnimCursorState.Idle);
					}
					else
					{
						spline.lengthCursor = cursor / totalLen;
					}
					break;
				}
				
				case AnimCursorState.Idle:
				{
					// In Idle, the animation restarts only once the current blocker stops
					// blocking.
					if(useBlocker && blockerInfo.blocker != null)
					{
						if(!blockerInfo.blocker.blocking)
						{
							goToAnimCursorState(AnimCursorState.Animating);
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// blockerInfo.update shifts its previous values on every call, so previous means the last
		/// call here, not the last frame.
		/// </summary>
		private void		updateLenCursorTarget()
		{
			if(useBlocker)
			{
				blockerInfo.update();
				lengthCursorTarget = blockerInfo.blockingCursor;
			}
			else
			{
				lengthCursorTarget = 1f;
			}
		}

		/// <summary>
		/// Both controller and animation modes read m_powerCursor. The season modes give a hard 1
		/// or 0 from seasonMask, which the curve can then scale.
		/// </summary>
		private void		applyPower()
		{
			float		p;
			switch(powerControlMode)
			{
				case(PowerControlMode.PowerFromController):
				case(PowerControlMode.PowerFromAnimation):
					// skip power computation as it's influenced by someone else:
					// the animation tool can compute it for us or it's influenced by some game components like the pathEvent
					p = powerFromController;
					break;
				case(PowerControlMode.PowerOnSeasonTransitionEnd):
				case(PowerControlMode.PowerOnSeasonTransitionStart):
					p = seasonMask.hasFlag(Manager.seasons.season) ? 1 : 0;
					break;
				default:
					p = seasonMask.hasFlag(Manager.seasons.season) ? 1 : 0;
					break;
			}
			
			if(usePowerCurve)
			{
				p *= powerCurve.Evaluate(powerCurveTime);
			}

			this.power = p;
			
			foreach(var windSlice in windSlices)
			{
				windSlice.power = this.power;
				windSlice.apply(this);
			}
		}

		private void					registerCallback()
		{
			if(powerControlMode == PowerControlMode.PowerFromController)
				return;
				
			Manager.seasons.register(this as ISeasonTransitionStartListener);
			Manager.seasons.register(this as ISeasonTransitionEndListener);
		}

		private void					unregisterCallback()
		{
			if(powerControlMode == PowerControlMode.PowerFromController)
				return;

			Manager.seasons.unregister(this as ISeasonTransitionStartListener);
			Manager.seasons.unregister(this as ISeasonTransitionEndListener);
		}

		void			ISeasonTransitionStartListener.onSeasonTransitionStart(Season _from, Season _to)
		{
			// Only transitions leaving or entering autumn change power here, whatever seasonMask
			// says. Leaving autumn takes precedence.
			if(powerControlMode != PowerControlMode.PowerOnSeasonTransitionStart)
				return;
			
			if(_from.isAutumn())
			{
				powerOff();
			}
			else if(_to.isAutumn())
			{
				powerOn();
			}
		}
		
		void			ISeasonTransitionEndListener.onSeasonTransitionEnd(Season _from, Season _to)
		{
			if(powerControlMode != PowerControlMode.PowerOnSeasonTransitionEnd)
				return;

			if(_from.isAutumn())
			{
				powerOff();
			}
			else if(_to.isAutumn())
			{
				powerOn();
			}
		}
		
		private Coroutine				powerCoroutine = null;

		/// <summary>
		/// Callers immediately replace powerCoroutine, so only one fade runs at a time.
		/// </summary>
		private void					stopCoroutine()
		{
			if(powerCoroutine == null)
				return;
				
			StopCoroutine(powerCoroutine);
		}

		private void					powerOn()
		{
			stopCoroutine();
			powerCoroutine = StartCoroutine(powerTransition(0f, 1f, 1f));
		}
		
		private void					powerOff()
		{
			stopCoroutine();
			powerCoroutine = StartCoroutine(powerTransition(1f, 0f, 1f));
		}
		
		/// <summary>
		/// Power restarts from _from rather than from its current value. With _time 1, after 0.25 s
		/// timeLeft is 0.75 and power is 0.25. The last step writes _to exactly.
		/// </summary>
		System.Collections.IEnumerator	powerTransition(float _from, float _to, float _time)
		{
			var timeLeft = _time;
			var done = false;
			while(!done)
			{
				timeLeft -= Time.deltaTime;
				if(timeLeft < 0)
				{
					timeLeft = 0;
					done = true;
				}
				
				power = Mathf.Lerp(_from, _to, 1f-(timeLeft/_time));
				
				if(!done)
					yield return null;
			}
			powerCoroutine = null;
		}
		
		/// <summary>
		/// Extends the cursor from the stored arrival point toward full length. For example, a
		/// stored cursor of 0.4 and a value of 0.5 give 0.7.
		/// </summary>
		public void		onCutsceneWindArrivalReplay(float _normalizedValue)
		{
			if(!useBlocker)
				return;
				
			var curCursor = blockerInfo.replayLastBlockerArrivalCursor;
			var newCursor = Mathf.Lerp(curCursor, 1f, _normalizedValue);
			spline.lengthCursor = newCursor;
		}

		/// <summary>
		/// Snaps the length to its target and goes straight to Idle, without animating. Nothing
		/// happens outside play mode.
		/// </summary>
		internal void	instantPowerOn()
		{
			goToAnimCursorState(AnimCursorState.InstantOn);
		}
	}
}
