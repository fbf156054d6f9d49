/*
 * Runs a seasonal tree that is empty or holds snow, water or ice. It drives an Animator through
 * triggers and a smoothed lean value, and spits projectiles. The starting state comes from saved
 * data, from the current season, or is Empty when useGpeActivation is set. After that, season
 * transitions or a GpeActivator change the state. goToState stores fill states in the archive and
 * fires the matching trigger. A Spit state remembers what to throw, and an animation marker later
 * spawns the projectile. Animator state proxies report Empty and idle-fill states back, which
 * updates the lean target and notifies the linked bumper.
 */
using System;
using Boomlagoon.Json;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class Snowtree : BaseMonoBehaviour, IArchiveClient, IActivableGpe, IEventListener<FogBlockEvent>, ISeasonTransitionStartListener
	{
		/// <summary>
		/// Lean output bounds: leanLerp 0 maps to one third and leanLerp 1 maps to 1.
		/// </summary>
		private const float leanLeft = 0.33333334f;

		private const float leanRight = 1f;

		public bool useGpeActivation;

		[Header("not editable links")]
		[Asset]
		public SnowtreeProjectile snowballPrefab;

		[Asset]
		public SnowtreeProjectile icePrefab;

		[Asset]
		public SnowtreeProjectile waterPrefab;

		public DetachableCameraSubject subject;

		public Snowtree.AnimParams parameters;

		public Transform expulseAnchor;

		public FeedbackPlayer feedbackPlayer;

		public GpeActivatorReceiver activatorReceiver;

		[Header("gameplay variables")]
		public SnowtreeTrajectoryData expulseTrajectory;

		/// <summary>
		/// Lean target used when the tree is full. It is derived in Start from the expulse
		/// direction.
		/// </summary>
		private float leanLerpTargetMax;

		private Snowtree.SpitType spitType;

		private readonly Snowtree.Archive archive = new Snowtree.Archive();

		public float leanSmoothSpeed = 1.2f;

		private float leanLerp = 0.5f;

		private float leanLerpTarget = 0.5f;

		private Snowtree.State state = Snowtree.State.Invalid;

		BaseArchive IArchiveClient.archive
		{
			get
			{
				return this.archive;
			}
		}

		public SnowTreeBumper bumper
		{
			get;
			set;
		}

		protected override void OnEnable()
		{
			this.dummy_OnEnable();
			this.registerCallback();
			if (this.subject != null)
			{
				this.subject.enabled = false;
			}
		}

		protected override void OnDisable()
		{
			this.dummy_OnDisable();
			this.unregisterCallback();
		}

		protected override void Start()
		{
			this.dummy_Start();
			this.feedbackPlayer.onFeedbackMarker += new Action<FeedbackMarker>(this.onFeedbackMarker);
			// The horizontal part of the trajectory direction maps to 0..1. For example, a
			// direction of (1,0) gives 1 and a full lean of 1, while straight up gives 0.5, so
			// lean is about 0.667.
			float num = this.expulseTrajectory.getDir().dot(Vector2.right);
			this.leanLerpTargetMax = num * 0.5f + 0.5f;
			this.initState();
		}

		protected override void Update()
		{
			this.dummy_Update();
			float deltaTime = Time.deltaTime;
			// Eases the lean toward its target each frame, then maps it into the one-third-to-1
			// range of the animator parameter.
			this.leanLerp = Math2d.interpolateTo(this.leanLerp, this.leanLerpTarget, deltaTime, this.leanSmoothSpeed);
			this.parameters.lean = Mathf.Lerp(0.33333334f, 1f, this.leanLerp);
		}

		/// <summary>
		/// Saved state wins over the season. A snowball that was lying on the ground is respawned
		/// at its saved position, but only in winter. Only the four fill/empty states are restored,
		/// and they are restored instantly without transitions.
		/// </summary>
		private void initState()
		{
			if (this.archive.hasPersistent)
			{
				Season season = Manager.seasons.season;
				if (this.archive.persistent.spawnSnowInstance && season == Season.Winter)
				{
					SnowtreeProjectile snowtreeProjectile = this.instantiateProjectile(SnowtreeProjectile.Type.Snow);
					snowtreeProjectile.initState(this.archive.persistent.spawnPos);
				}
				switch (this.archive.persistent.state)
				{
				case Snowtree.State.Empty:
				case Snowtree.State.FillSnow:
				case Snowtree.State.FillWater:
				case Snowtree.State.FillIce:
					this.goToState(this.archive.persistent.state, true);
					break;
				}
			}
			else if (this.useGpeActivation)
			{
				this.goToState(Snowtree.State.Empty, true);
			}
			else
			{
				this.determineStateDependingSeason(Manager.seasons.season);
			}
		}

		/// <summary>
		/// Winter fills with snow, spring fills with water, and summer and autumn empty the tree.
		/// All of these changes are animated.
		/// </summary>
		private void determineStateDependingSeason(Season _season)
		{
			Season season = _season;
			if (season != Season.Winter)
			{
				if (season != Season.Spring)
				{
					if (season == Season.Summer || season == Season.Autumn)
					{
						this.goToState(Snowtree.State.Empty, false);
					}
				}
				else
				{
					this.goToState(Snowtree.State.FillWater, false);
				}
			}
			else
			{
				this.goToState(Snowtree.State.FillSnow, false);
			}
		}

		/// <summary>
		/// Requests for the current state are ignored. The previous state is kept to pick
		/// transition triggers and the spit type. Spit is never written to the archive, so a save
		/// made mid-spit keeps the last fill state.
		/// </summary>
		private void goToState(Snowtree.State _state, bool _instant = false)
		{
			if (this.state == _state)
			{
				return;
			}
			Snowtree.State state = this.state;
			this.state = _state;
			switch (this.state)
			{
			case Snowtree.State.Empty:
			case Snowtree.State.FillSnow:
			case Snowtree.State.FillWater:
			case Snowtree.State.FillIce:
				this.archive.persistent.state = this.state;
				break;
			}
			Animator animator = this.parameters.animator;
			switch (this.state)
			{
			case Snowtree.State.Empty:
			{
				this.leanLerpTarget = 0.5f;
				// Instant mode snaps the lean and plays the empty idle directly. Otherwise, only a
				// tree holding snow or water plays the clear animation.
				if (_instant)
				{
					animator.SetTrigger(Snowtree.AnimParams.idleInstantHash);
					this.leanLerp = this.leanLerpTarget;
					this.parameters.lean = this.leanLerpTarget;
					return;
				}
				if (state == Snowtree.State.FillSnow || state == Snowtree.State.FillWater)
				{
					animator.SetTrigger(Snowtree.AnimParams.clearHash);
					return;
				}
				break;
			}
			case Snowtree.State.FillSnow:
				// Instant fills also arm the bumper immediately and snap the lean to its full
				// value. Animated fills instead wait for the animator to reach the idle state.
				if (_instant)
				{
					if (this.bumper)
					{
						this.bumper.onSnowtreeInstantFillState();
					}
					animator.SetTrigger(Snowtree.AnimParams.fillSnowInstantHash);
					this.leanLerp = (this.leanLerpTarget = this.leanLerpTargetMax);
					this.parameters.lean = this.leanLerpTarget;
				}
				else
				{
					// Coming from water plays the water-to-snow transition instead of the plain
					// fill.
					animator.SetTrigger((state != Snowtree.State.FillWater) ? Snowtree.AnimParams.fillSnowHash : Snowtree.AnimParams.waterToSnowHash);
				}
				break;
			case Snowtree.State.FillWater:
				if (_instant)
				{
					if (this.bumper)
					{
						this.bumper.onSnowtreeInstantFillState();
					}
					animator.SetTrigger(Snowtree.AnimParams.fillWaterInstantHash);
					this.leanLerp = (this.leanLerpTarget = this.leanLerpTargetMax);
					this.parameters.lean = this.leanLerpTarget;
				}
				else
				{
					// Coming from snow plays the snow-to-water transition instead of the plain
					// fill.
					animator.SetTrigger((state != Snowtree.State.FillSnow) ? Snowtree.AnimParams.fillWaterHash : Snowtree.AnimParams.snowToWaterHash);
				}
				break;
			// Ice always plays the water-to-ice transition, even in instant mode.
			case Snowtree.State.FillIce:
				animator.SetTrigger(Snowtree.AnimParams.waterToIceHash);
				break;
			case Snowtree.State.Spit:
			{
				// The contents to throw come from the state left behind. Any state without
				// contents gives Empty, which spawns nothing when the marker arrives.
				Snowtree.State state2 = state;
				switch (state2)
				{
				case Snowtree.State.FillIce:
					this.spitType = Snowtree.SpitType.Ice;
					break;
				case Snowtree.State.FillSnow:
					this.spitType = Snowtree.SpitType.Snow;
					break;
				case Snowtree.State.FillWater:
					this.spitType = Snowtree.SpitType.Water;
					break;
				default:
					this.spitType = Snowtree.SpitType.Empty;
					break;
				}
				animator.SetTrigger(Snowtree.AnimParams.spitHash);
				// The camera subject is turned on for the spit and off again when the animator
				// reaches Empty.
				if (this.subject != null)
				{
					this.subject.enabled = true;
				}
				break;
			}
			}
		}

		/// <summary>
		/// Trees that use GPE activation ignore season transitions. Only other trees listen to the
		/// season manager, from enable to disable.
		/// </summary>
		private void registerCallback()
		{
			if (this.useGpeActivation)
			{
				return;
			}
			Manager.seasons.register(this);
		}

		private void unregisterCallback()
		{
			if (this.useGpeActivation)
			{
				return;
			}
			Manager.seasons.unregister(this);
		}

		void ISeasonTransitionStartListener.onSeasonTransitionStart(Season _from, Season _to)
		{
			this.determineStateDependingSeason(_to);
		}

		/// <summary>
		/// Called by the bumper once its light reaches the tree. Fog blocks the spit.
		/// </summary>
		public void tryExpulse()
		{
			if (this.isInFog)
			{
				return;
			}
			this.goToState(Snowtree.State.Spit, false);
		}

		/// <summary>
		/// Only Spit markers act. Snow and water play a feedback and launch their prefab. Ice
		/// launches without a feedback. Each projectile reports its grounded state back to this
		/// tree.
		/// </summary>
		private void onFeedbackMarker(FeedbackMarker _feedbackMarker)
		{
			if (_feedbackMarker.action != FeedbackMarker.MarkerAction.Spit)
			{
				return;
			}
			Vector2 position = this.expulseAnchor.position2d();
			switch (this.spitType)
			{
			case Snowtree.SpitType.Snow:
				this.feedbackPlayer.play(Feedback.bank.snowtree.spitSnow);
				SnowtreeProjectile expl = Snowtree.instantiate<SnowtreeProjectile>(this.snowballPrefab, base.transform.parent, null, null, null, Space.World, null);
				expl.expulse(position, this.expulseTrajectory, new Action<SnowtreeProjectile, bool>(this.onSpawnEnterExitGroundedState));
				break;
			case Snowtree.SpitType.Water:
				this.feedbackPlayer.play(Feedback.bank.snowtree.spitWater);
				SnowtreeProjectile expl2 = Snowtree.instantiate<SnowtreeProjectile>(this.waterPrefab, base.transform.parent, null, null, null, Space.World, null);
				expl2.expulse(position, this.expulseTrajectory, new Action<SnowtreeProjectile, bool>(this.onSpawnEnterExitGroundedState));
				break;
			case Snowtree.SpitType.Ice:
			{
				SnowtreeProjectile expl3 = Snowtree.instantiate<SnowtreeProjectile>(this.icePrefab, base.transform.parent, null, null, null, Space.World, null);
				expl3.expulse(position, this.expulseTrajectory, new Action<SnowtreeProjectile, bool>(this.onSpawnEnterExitGroundedState));
				break;
			}
			}
		}

		/// <summary>
		/// Animator state proxies call this. Reaching Empty confirms the state, clears any leftover
		/// clear trigger so it cannot fire again, tells the bumper the tree is empty, and stops the
		/// camera subject. Reaching the snow or water idle raises the lean and tells the bumper the
		/// tree is filled.
		/// </summary>
		public void onAnimatorStateEnter(SnowtreeAnimatorStateProxy _state, AnimatorStateInfo _stateInfo, int _layerIndex)
		{
			switch (_state.state)
			{
			case Snowtree.AnimatorState.Empty:
				this.goToState(Snowtree.State.Empty, false);
				this.parameters.animator.ResetTrigger(Snowtree.AnimParams.clearHash);
				if (this.bumper)
				{
					this.bumper.onSnowtreeStateChanged(true);
				}
				if (this.subject != null)
				{
					this.subject.enabled = false;
				}
				break;
			case Snowtree.AnimatorState.IdleSnow:
				this.leanLerpTarget = this.leanLerpTargetMax;
				if (this.bumper)
				{
					this.bumper.onSnowtreeStateChanged(false);
				}
				break;
			case Snowtree.AnimatorState.IdleWater:
				this.leanLerpTarget = this.leanLerpTargetMax;
				if (this.bumper)
				{
					this.bumper.onSnowtreeStateChanged(false);
				}
				break;
			}
		}

		public void onAnimatorStateExit(SnowtreeAnimatorStateProxy _state, AnimatorStateInfo _stateInfo, int _layerIndex)
		{
		}

		/// <summary>
		/// Only snowballs are tracked. Their grounded flag and position are saved so initState can
		/// respawn them.
		/// </summary>
		private void onSpawnEnterExitGroundedState(SnowtreeProjectile _spawn, bool _enter)
		{
			if (_spawn.type != SnowtreeProjectile.Type.Snow)
			{
				return;
			}
			this.archive.persistent.spawnSnowInstance = _enter;
			this.archive.persistent.spawnPos = (Vector2)_spawn.transform.position;
		}

		/// <summary>
		/// Returns null for any type other than ice, snow or water.
		/// </summary>
		private SnowtreeProjectile instantiateProjectile(SnowtreeProjectile.Type _type)
		{
			SnowtreeProjectile.Type type = _type;
			if (type == SnowtreeProjectile.Type.Ice)
			{
				return Snowtree.instantiate<SnowtreeProjectile>(this.icePrefab, base.transform.parent, null, null, null, Space.World, null);
			}
			if (type == SnowtreeProjectile.Type.Snow)
			{
				return Snowtree.instantiate<SnowtreeProjectile>(this.snowballPrefab, base.transform.parent, null, null, null, Space.World, null);
			}
			if (type != SnowtreeProjectile.Type.Water)
			{
				return null;
			}
			return Snowtree.instantiate<SnowtreeProjectile>(this.waterPrefab, base.transform.parent, null, null, null, Space.World, null);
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
		/// Offers an activation only when the active season would change the contents. Empty trees
		/// answer in spring or winter. Snow or ice answers outside winter, and water answers
		/// outside spring. Spit, Invalid and fog are discarded.
		/// </summary>
		ActivableGpeQueryResult IActivableGpe.queryActivation()
		{
			if (this.isInFog)
			{
				return ActivableGpeQueryResult.Discard;
			}
			Season season = Manager.seasons.season;
			switch (this.state)
			{
			case Snowtree.State.Empty:
				if (season == Season.Spring || season == Season.Winter)
				{
					return ActivableGpeQueryResult.SeasonActivation;
				}
				break;
			case Snowtree.State.FillSnow:
			case Snowtree.State.FillIce:
				if (season != Season.Winter)
				{
					return ActivableGpeQueryResult.SeasonActivation;
				}
				break;
			case Snowtree.State.FillWater:
				if (season != Season.Spring)
				{
					return ActivableGpeQueryResult.SeasonActivation;
				}
				break;
			}
			return ActivableGpeQueryResult.Discard;
		}

		/// <summary>
		/// Uses the activator's season, not the manager's. Winter refills only water or empty
		/// trees, and spring melts empty, snow or ice trees. The done callback runs right after,
		/// even when the state did not change.
		/// </summary>
		void IActivableGpe.onActivation(GpeActivator _activator, Action _activationDoneCallback)
		{
			Season season = _activator.season;
			switch (season)
			{
			case Season.Summer:
			case Season.Autumn:
				this.goToState(Snowtree.State.Empty, false);
				break;
			case Season.Winter:
				if (this.state == Snowtree.State.FillWater || this.state == Snowtree.State.Empty)
				{
					this.goToState(Snowtree.State.FillSnow, false);
				}
				break;
			case Season.Spring:
				if (this.state == Snowtree.State.Empty || this.state == Snowtree.State.FillSnow || this.state == Snowtree.State.FillIce)
				{
					this.goToState(Snowtree.State.FillWater, false);
				}
				break;
			}
			_activationDoneCallback();
		}

		bool IActivableGpe.shouldCancelActivation(GpeActivator _activator)
		{
			return false;
		}

		private enum SpitType
		{
			Empty,
			Water,
			Snow,
			Ice
		}

		public enum State
		{
			Empty,
			FillSnow,
			FillWater,
			FillIce,
			Spit,
			Invalid
		}

		/// <summary>
		/// Persistent record: the last fill state plus whether a snowball lies on the ground, and
		/// where.
		/// </summary>
		public struct SaveData
		{
			public Snowtree.State state;

			public bool spawnSnowInstance;

			public Vector2 spawnPos;

			public JsonObject toJson()
			{
				return new JsonObject
				{
					{
						"__type",
						"Snowtree_SaveData"
					},
					{
						"state",
						this.state
					},
					{
						"spawnSnowInstance",
						this.spawnSnowInstance
					},
					{
						"spawnPos",
						this.spawnPos
					}
				};
			}

			/// <summary>
			/// Fields whose key is missing keep their current value. The state is read as an
			/// integer and cast.
			/// </summary>
			public void fromJson(JsonObject _json)
			{
				JsonValue value;
				if (_json.TryGetValue("state", out value))
				{
					this.state = (Snowtree.State)((int)value);
				}
				if (_json.TryGetValue("spawnSnowInstance", out value))
				{
					this.spawnSnowInstance = (bool)value;
				}
				if (_json.TryGetValue("spawnPos", out value))
				{
					this.spawnPos = (Vector2)value;
				}
			}

			public static implicit operator JsonValue(Snowtree.SaveData value)
			{
				return new JsonValue(value.toJson());
			}

			/// <summary>
			/// Starts from default values, so missing keys become Empty, false and the zero vector.
			/// </summary>
			public static implicit operator Snowtree.SaveData(JsonValue value)
			{
				Snowtree.SaveData result = default(Snowtree.SaveData);
				result.fromJson(value.Object);
				return result;
			}
		}

		private class Archive : PersistentArchive<Snowtree.SaveData>
		{
		}

		[Serializable]
		public class AnimParams
		{
			/// <summary>
			/// Trigger and parameter hashes are computed once and shared by every tree.
			/// </summary>
			public static readonly int idleInstantHash = Animator.StringToHash("idle empty instant");

			public static readonly int leanHash = Animator.StringToHash("lean");

			public static readonly int spitHash = Animator.StringToHash("spit");

			public static readonly int clearHash = Animator.StringToHash("clear");

			public static readonly int fillWaterHash = Animator.StringToHash("fill water");

			public static readonly int fillWaterInstantHash = Animator.StringToHash("fill water instant");

			public static readonly int fillSnowHash = Animator.StringToHash("fill snow");

			public static readonly int fillSnowInstantHash = Animator.StringToHash("fill snow instant");

			public static readonly int waterToIceHash = Animator.StringToHash("water to ice");

			public static readonly int waterToSnowHash = Animator.StringToHash("water to snow");

			public static readonly int snowToWaterHash = Animator.StringToHash("snow to water");

			public Animator animator;

			/// <summary>
			/// Reads and writes the animator's lean float directly, without caching it.
			/// </summary>
			public float lean
			{
				get
				{
					return this.animator.GetFloat(Snowtree.AnimParams.leanHash);
				}
				set
				{
					this.animator.SetFloat(Snowtree.AnimParams.leanHash, value);
				}
			}
		}

		/// <summary>
		/// Values sent by SnowtreeAnimatorStateProxy. IdleIce has no handling in
		/// onAnimatorStateEnter.
		/// </summary>
		public enum AnimatorState
		{
			Empty,
			IdleSnow,
			IdleWater,
			IdleIce
		}
	}
}
