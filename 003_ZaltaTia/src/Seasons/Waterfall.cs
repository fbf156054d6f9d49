/*
 * Drives a ribbon-rendered waterfall between a flowing and a frozen look, and also runs an appear
 * animation that grows its width and length. A single solidLiquidFactor (1 liquid, 0 solid) is the
 * hub: setting it recomputes speed and pushes the factor into each water slice, the inverted
 * factor into each ice slice and the ice spawner, attenuates flow feedback, and then calls the
 * onSolidLiquidFactorChanged hook. A change of state comes from season-transition events
 * (registered in OnEnable unless useGpeActivation is set) or from GPE activation. Either path
 * starts a one-second coroutine that replaces any running one. An attached IWaterAttachable is
 * told about length-cursor changes in Start, appear and hide.
 */
using UnityEngine;

using System;

using Swing;

using Swing.Geometry;

using System.Collections;



namespace ZaltaTia.Seasons {
	using RibbonRenderer = Swing.Geometry.RibbonRenderer;

	public abstract class Waterfall : RibbonComponent, IActivableGpe, IWaterSupport, ISeasonTransitionEndListener {

		/// <summary>
		/// Its target colour multiplies the colour of every slice renderer.
		/// </summary>
		public SeasonColors mainColor = Color.white;



		[System.Serializable]

		public class AppearParam {

			public AnimationCurve appearWidthCurve;

			public AnimationCurve appearLengthCursorCurve;

			/// <summary>
			/// 0 means hidden and 1 fully appeared; both appear curves are sampled at this value
			/// and clamped to 0..1.
			/// </summary>
			[Range(0.0f, 1.0f)]

			public float appearCursor = 1.0f;

			public float startWidth;

			public float endWidth = 6.3f;

			public float minParticleScale;

			public float maxParticleScale = 1.0f;

			public float appearSpeed = 30.0f;

		}



		[System.Serializable]

		public class WaterSlice {

			public string name;



			public RibbonRenderer renderer;

			public float speedFactor;



			public ParticleSystem particle;

			public Transform particleTransform;



			public Color colorOn = Color.white;

			public Color colorOff = Color.white;



			/// <summary>
			/// Tracks whether the particles are playing, so Play and Stop are issued only on a
			/// change.
			/// </summary>
			private bool particlePlaying = false;

			private Color color;



			public float solidLiquidFactor {

				set {

					color = Color.Lerp(colorOff, colorOn, value);



					if(particle == null) {

						return;

					}



					// The threshold gives on/off behaviour: 0.995 starts the particles, 0.98 stops
					// them, and exactly 0.99 leaves them as they are.
					if(value < 0.99f && particlePlaying) {

						particlePlaying = false;

						particle.Stop(true);

						return;

					}



					if(value > 0.99f && !particlePlaying) {

						particlePlaying = true;

						particle.Play(true);

					}

				}

			}



			public void applySolidLiquidFactor(Waterfall _owner) {

				renderer.uvScroll = new Vector2(speedFactor * _owner.speed, 0.0f);

				renderer.color = color * _owner.mainColor.target;



				// A fully frozen owner also clears the particles already emitted, which the setter
				// alone does not do.
				if(particle != null && _owner.solidLiquidFactor.approx(0.0f)) {

					particlePlaying = false;

					particle.Stop(true);

					particle.Clear(true);

				}

			}



			public void stopAllParticles() {

				if(particle == null) {

					return;

				}



				particlePlaying = false;

				particle.Stop();

				particle.Clear();

			}

		}



		[System.Serializable]

		public class IceSlice {

			public string name;



			public RibbonRenderer renderer;

			public Spline spline;

			public MeshFilter filter;

			public float speedFactor;



			public ParticleSystem particle;

			public Transform particleTransform;

			public RibbonAttachPoint attachPoint;

			public Color colorOn = Color.white;

			public Color colorOff = Color.white;

			public float transitionDistance = 5.0f;

			public float transitionTile = 1.25f;



			private Color color;

			private float distance;



			public float solidLiquidFactor {

				set {

					color = Color.Lerp(colorOff, colorOn, value);



					// A value of 1 gives -transitionDistance and 0 gives totalLength +
					// transitionDistance; with length 20 and transition 5, 1 gives -5, 0.5 gives
					// 10 and 0 gives 25.
					float endDist = spline.totalLength + transitionDistance;

					float startDist = -transitionDistance;

					distance = Mathf.Lerp(endDist, startDist, value);

				}

			}



			public void applySolidLiquidFactor(Waterfall _owner) {

				renderer.uvScroll = new Vector2(speedFactor * _owner.speed, 0.0f);

				renderer.color = color * _owner.mainColor.target;



				{

					// This local shadows the ribbon renderer field; it is the mesh filter's own
					// Renderer that receives the property block.
					var renderer = filter.GetComponent<Renderer>();

					var properties = ZaltaTia.SwingMaterialPropertyBlock.get(renderer);



					properties.SetFloat(ZaltaTia.ShaderID._Distance, distance);

					properties.SetFloat(ZaltaTia.ShaderID._MaskTransitionDistance, transitionDistance);

					properties.SetFloat(ZaltaTia.ShaderID._MaskTransitionTile, transitionTile);

					properties.SetFloat(ZaltaTia.ShaderID._MaskTransitionUvFactor, -1.0f);



					renderer.SetPropertyBlock(properties);

				}



				if(attachPoint != null) {

					// The attach point follows distance clamped onto the spline. The particle's x
					// scale becomes the ribbon width times the spline's scale at that point.
					attachPoint.distanceOffset = Mathf.Clamp(distance, 0.0f, spline.totalLength);

					float deformation = spline.getScaleAtDistance(attachPoint.distanceOffset);

					float width = renderer.width;

					var particleTrans = particle.transform;

					var localScale = particleTrans.localScale;

					localScale.x = width * deformation;

					particleTrans.localScale = localScale;

				}

			}



			public void stopAllParticles() {

				if(particle == null) {

					return;

				}



				particle.Stop();

				particle.Clear();

			}

		}



		/// <summary>
		/// When true, the component never registers with the season manager, so only IActivableGpe
		/// activation changes the state.
		/// </summary>
		public bool useGpeActivation;



		private enum State {

			Invalid,

			Solid,

			Liquid

		}



		/// <summary>
		/// Stays Invalid until initSolidLiquidFactor runs in Start.
		/// </summary>
		private State state = State.Invalid;



		[SerializeField]

		private AppearParam appearParam;

		public float speedOn;

		public float speedOff;



		public FeedbackPlayer feedbackPlayer;

		public WaterfallFeedbackBank feedbackBank;



		private float solidLiquidLerpValue;



		public WaterSlice[] waterSlices;

		public IceSlice[] iceSlices;



		public WaterfallSpawner iceSpawner;



		/// <summary>
		/// Mirrors whether idle flow feedback was last started, so playIdleFeedback ignores
		/// repeated requests.
		/// </summary>
		private bool feedbackPlaying = false;



		private Coroutine transitionCoroutine;



		private IWaterAttachable waterAttachable;



		/// <summary>
		/// Collapses the ribbon to cursor 0, stops the idle feedback and the particles, and
		/// destroys the spawned ice.
		/// </summary>
		public void hide() {

			appearParam.appearCursor = 0.0f;

			updateAppear();



			playIdleFeedback(false);



			stopAllParticles();

			clearAllSpawns();



			if(waterAttachable != null) {

				// Sends the same 1 then 0 pair that appear sends before its animation starts.
				waterAttachable.onCursorChanged(ribbon, 1.0f, 0.0f);

			}

		}



		private void clearAllSpawns() {

			if((bool)iceSpawner) {

				iceSpawner.destroySpawns();

			}

		}



		public float appear() {

			// Length over speed, so a 60-unit ribbon at speed 30 takes 2 seconds; the value is
			// returned so a caller can wait for it.
			var totalDuration = ribbon.totalLength / appearParam.appearSpeed;



			if(waterAttachable != null) {

				waterAttachable.onCursorChanged(ribbon, 1.0f, 0.0f);

			}



			playIdleFeedback(true);



			StartCoroutine(appearCoroutine(totalDuration));

			return totalDuration;

		}



		private IEnumerator appearCoroutine(float _time) {

			float timeElapsed = 0;

			do {

				// The value is sampled before deltaTime is added, so the first frame applies 0.
				// The loop ends after the frame in which the value clamps to exactly 1.
				var normalized = Mathf.Clamp01(timeElapsed / _time);



				if(waterAttachable != null) {

					// The attachable gets the previous cursor first and then the new one.
					waterAttachable.onCursorChanged(ribbon, appearParam.appearCursor, normalized);

				}



				appearParam.appearCursor = normalized;

				updateAppear();



				timeElapsed += Time.deltaTime;

				yield return null;

			} while(appearParam.appearCursor < 1.0f);

		}



		public float speed {

			get; set;

		}



		public float solidLiquidFactor {

			get {

				return solidLiquidLerpValue;

			}

			// speed must be set before the slices run, because they read the owner's speed for
			// their UV scroll.
			private set {

				solidLiquidLerpValue = value;

				speed = Mathf.Lerp(speedOff, speedOn, value);



				applySolidLiquidFactor();

			}

		}



		protected override void OnEnable() {

			base.dummy_OnEnable();

			registerCallback();

		}



		protected override void OnDisable() {

			base.dummy_OnDisable();

			unregisterCallback();

		}



		protected override void Start() {

			base.dummy_Start();

			initSolidLiquidFactor();



			if(waterAttachable != null) {

				// Reports the ribbon's current length cursor to the attachable, with 0 as the
				// previous value.
				waterAttachable.onCursorChanged(ribbon, 0.0f, ribbon.lengthCursor);

			}

		}



		public override void onSplineUpdate(SplineUpdateType _updateType) {

			base.onSplineUpdate(_updateType);

			// A spline edit snaps the factor back to the current season, and any transition in
			// progress is overwritten on its next frame.
			initSolidLiquidFactor();

		}



		private void registerCallback() {

			if( useGpeActivation ) {

				return;
			}



			Manager.seasons.register(this);

		}



		private void unregisterCallback() {

			if( useGpeActivation ) {

				return;

			}



			Manager.seasons.unregister(this);

		}



		private void updateAppear() {

			float widthT = Mathf.Clamp01(appearParam.appearWidthCurve.Evaluate(appearParam.appearCursor));

			float lengthT = Mathf.Clamp01(appearParam.appearLengthCursorCurve.Evaluate(appearParam.appearCursor));



			float width = Mathf.Lerp(appearParam.startWidth, appearParam.endWidth, widthT);

			float particleScale = Mathf.Lerp(appearParam.minParticleScale, appearParam.maxParticleScale, widthT);



			foreach(var item in waterSlices) {

				item.renderer.width = width;

				item.renderer.ribbon.lengthCursor = lengthT;



				if(item.particleTransform != null) {

					item.particleTransform.localScale = item.particleTransform.localScale.x(particleScale);

				}

			}



			foreach(var item in iceSlices) {

				item.renderer.width = width;

				item.renderer.ribbon.lengthCursor = lengthT;



				if(item.particleTransform != null) {

					item.particleTransform.localScale = item.particleTransform.localScale.x(particleScale);

				}

			}

		}



		private void initSolidLiquidFactor() {

			// Snaps without a transition: winter gives 0 (solid) and any other season gives 1
			// (liquid).
			var isWinter = SeasonExtensions.isWinter(Manager.seasons.season);

			solidLiquidFactor = isWinter ? 0.0f : 1.0f;

			state = isWinter ? State.Solid : State.Liquid;



			checkFeedbackIdlePlay();

		}



		private void checkFeedbackIdlePlay() {

			// Feedback is skipped outside play mode, for example when a spline is edited in the
			// editor.
			if(!Application.isPlaying) {

				return;

			}



			if(!feedbackPlayer) {

				return;

			}



			// Idle flow plays unless the waterfall is fully frozen.
			playIdleFeedback(! solidLiquidFactor.approx(0.0f));

		}



		private void playIdleFeedback(bool _play) {

			// Nothing happens without a feedback bank assigned.
			if(!feedbackBank) {

				return;

			}



			if(feedbackPlaying == _play) {

				return;

			}



			feedbackPlaying = _play;



			if(_play) {

				feedbackPlayer.play(Feedback.bank.waterfall.flowSpline);

				feedbackPlayer.play(Feedback.bank.waterfall.flowFloorPos);

			}

			else {

				feedbackPlayer.stop(feedbackBank.flowSpline, false);

				feedbackPlayer.stop(feedbackBank.flowFloorPos, false);

			}

		}



		public void stopAllParticles() {

			foreach(var slice in waterSlices) {

				slice.stopAllParticles();

			}



			foreach(var slice in iceSlices) {

				slice.stopAllParticles();

			}

		}



		private void applySolidLiquidFactor() {

			foreach(var waterSlice in waterSlices) {

				waterSlice.solidLiquidFactor = solidLiquidFactor;

				waterSlice.applySolidLiquidFactor(this);

			}



			{

				// Ice is the complement of water, so a liquid factor of 0.25 gives ice slices and
				// the spawner 0.75.
				var iceFactor = 1.0f - solidLiquidFactor;



				foreach(var iceSlice in iceSlices) {

					iceSlice.solidLiquidFactor = iceFactor;

					iceSlice.applySolidLiquidFactor(this);

				}



				if((bool)iceSpawner) {

					iceSpawner.cursor = iceFactor;

				}



				if((bool)feedbackPlayer) {

					// Flow sound is scaled by the liquid factor, so it fades out as the waterfall
					// freezes.
					feedbackPlayer.attenuate(Feedback.bank.waterfall.flowSpline, solidLiquidFactor);

					feedbackPlayer.attenuate(Feedback.bank.waterfall.flowFloorPos, solidLiquidFactor);

				}



				// Runs last, so an override sees every slice already updated.
				onSolidLiquidFactorChanged();

			}

		}



		protected virtual void onSolidLiquidFactorChanged() {

		}



		/// <summary>
		/// A winter destination always freezes; leaving winter thaws; a change between two
		/// non-winter seasons does nothing.
		/// </summary>
		void ISeasonTransitionEndListener.onSeasonTransitionEnd(Season _from, Season _to) {

			if(_to.isWinter()) {

				toSolidState();

				return;

			}



			if(_from.isWinter()) {

				toLiquidState();

				return;

			}

		}



		private void stopCoroutine() {

			if(transitionCoroutine == null) {

				return;

			}



			// The handle is not cleared here; each caller overwrites it with a new coroutine right
			// after.
			StopCoroutine(transitionCoroutine);

		}



		public void toLiquidState() {

			state = State.Liquid;



			if(feedbackPlayer) {

				feedbackPlayer.play(Feedback.bank.waterfall.unfroze);

			}



			stopCoroutine();

			// Always runs from 0 to 1, so a thaw that interrupts a freeze first jumps to fully
			// solid.
			transitionCoroutine = StartCoroutine(solidLiquidFactorTransition(0.0f, 1.0f, 1));

		}



		public void toSolidState() {

			state = State.Solid;



			stopCoroutine();



			if((bool)iceSpawner) {

				// The spawner is reseeded before the freeze begins feeding it rising cursor
				// values.
				iceSpawner.reseed();

			}



			if(feedbackPlayer) {

				feedbackPlayer.play(Feedback.bank.waterfall.froze);

			}

			transitionCoroutine = StartCoroutine(solidLiquidFactorTransition(1.0f, 0.0f, 1));

		}



		private IEnumerator solidLiquidFactorTransition(float _from, float _to, float _time) {

			// For example, with _time 1 and frames of 0.25 s, the factor steps 0.25, 0.5, 0.75,
			// then 1. The last frame clamps timeLeft to 0, applies exactly _to and ends without
			// yielding.
			float timeLeft = _time;

			bool done = false;

			while(! done) {

				timeLeft -= Time.deltaTime;

				if(timeLeft < 0.0f) {

					timeLeft = 0.0f;

					done = true;

				}



				solidLiquidFactor = Mathf.Lerp(_from, _to, 1.0f - timeLeft / _time);



				if(! done) {

					yield return null;

				}

			}



			// Clears the handle only on natural completion; a coroutine stopped early never
			// reaches this line.
			transitionCoroutine = null;

		}



		ActivableGpeQueryResult IActivableGpe.queryActivation() {

			// Asks for activation only when the state disagrees with the current season; an
			// Invalid state disagrees with both.
			var isWinter = SeasonExtensions.isWinter(Manager.seasons.season);

			if(isWinter && state != State.Solid) {

				return ActivableGpeQueryResult.SeasonActivation;

			}



			if(! isWinter && state != State.Liquid) {

				return ActivableGpeQueryResult.SeasonActivation;

			}



			return ActivableGpeQueryResult.Discard;

		}



		void IActivableGpe.onActivation(GpeActivator _activator, System.Action _activationDoneCallback) {

			// Uses the activator's season, not the season manager's.
			if(SeasonExtensions.isWinter(_activator.season)) {

				toSolidState();

			}

			else {

				toLiquidState();

			}



			// The callback fires right after the transition starts, not when it finishes.
			_activationDoneCallback();

		}



		bool IActivableGpe.shouldCancelActivation(GpeActivator _activator) {

			return false;

		}



		void IWaterSupport.attach(IWaterAttachable _waterAttachable) {

			// Holds one attachable; a later call replaces the earlier one.
			waterAttachable = _waterAttachable;

		}

	}

}
