/*
 * Drives a tree that moves water between itself and a linked IRainTreeTarget using three state
 * machines: body (empty, gathering, full, dumping), stem (hidden, displayed) and flower (close,
 * ready to open, open). Season activations show or hide the stem, and trigger enter and exit move
 * the flower between closed and ready. The companion RainTreeYapActivableGpe opens the flower and
 * then calls YapActivation, which starts gathering or dumping. While water moves, player control
 * is taken, a camera subject may be registered and the straw material is animated; updateState
 * returns to an idle state once the target can no longer give or take water. Every body transition
 * writes the empty flag to a persistent archive, which initState reads back on Start.
 */
using UnityEngine;
using System.Collections;
using Swing.Geometry;
using System;
using Swing;

namespace ZaltaTia.Seasons {
	using Ribbon = Swing.Geometry.Ribbon;

	[MaterialModifier.MaterialModifier("RainTree",107)]
	[DisallowMultipleComponent]
	public abstract class RainTree:BaseMonoBehaviour,IEventListener<TriggerData>,__IEventListenerInternal,IActivableGpe,IStickEventListener,IArchiveClient {

		[Tooltip("The object the tree can interact with")]
		[Interface(typeof(IRainTreeTarget))]
		public MonoBehaviour m_queryTarget;
		/// <summary>
		/// Casts the inspector reference on each access, so it is null whenever m_queryTarget is
		/// unset.
		/// </summary>
		IRainTreeTarget queryTarget {
			get {
				return ((IRainTreeTarget)m_queryTarget);
			}
		}
		BaseArchive IArchiveClient.archive {
			get {
				return archive;
			}
		}

		/// <summary>
		/// The stored flag means "empty": it is true on entering IdleEmpty or DumpingWater and
		/// false on entering IdleFull or GatheringWater.
		/// </summary>
		void writeArchive(bool _isEmpty) {
			archive.persistent = _isEmpty;
		}


		[Tooltip("if the raintree target start level is >= to startEmptyOnTargetLevel, the trainn tree is empty, else it's full")]
		public int startEmptyOnTargetLevel = 1;
		[Tooltip("Make the camera subject active while removing/adding water to frame the result action")]
		public bool useCameraSubject;
		[Tooltip("Time taken to frame the subject if useCameraSubject is used")]
		[DependsOn("useCameraSubject")]
		public float cameraSubjectTime = 1;

		[SerializeField][Header("internal")]
		CarpetCollider collider;
		[SerializeField]BoxCameraSubject subject;
		/// <summary>
		/// Holds a single persistent bool; initState uses hasPersistent to choose between the saved
		/// state and one derived from the target's starting level.
		/// </summary>
		private readonly Archive archive = new Archive();

		private class Archive:PersistentArchive<bool> {
		}


		public AnimParams animParams;
	#region Feedback
		public FeedbackPlayer feedbackPlayer;
		public RaintreeFeedbackBank bank;
	#endregion Feedback

	#region StickFeedback
		public StickEventHandler stickEventHandler;
	#endregion

	#region States
		/// <summary>
		/// Sets the starting state instantly, then subscribes to stick events so that each one
		/// plays the bounce trigger.
		/// </summary>
		protected override void Start() {
			dummy_Start();
			initState();
			userStuck = false;
			stickEventHandler.register(this);
		}
	#region Update

		/// <summary>
		/// The state update runs first, so a gather or dump that ends this frame clears userStuck
		/// before the stuck check below.
		/// </summary>
		protected override void Update() {
			dummy_Update();
			updateState();
			// The Start stuck event is sent once to the collider's users; it is sent again only
			// after a gather or dump finishes and resets userStuck.
			if( (!userStuck) && Manager.main.player.isYapPressed() && (stemState != StemState.Hidden) && (flowerState != FlowerState.Close)  ) {
				collider.users.sendEvent(this,StuckOnPlatformEvent.State.Start);
				userStuck = true;
			}
		}


	#region States Init
		/// <summary>
		/// Stem and flower are assigned directly rather than through their goTo methods, so no
		/// animator triggers fire on startup.
		/// </summary>
		void initState() {
			stemState = StemState.Hidden;
			flowerState = FlowerState.Close;
		
			if(archive.hasPersistent) {
				if(archive.persistent)
					goToBodyState(BodyState.IdleEmpty,true);
				else
					goToBodyState(BodyState.IdleFull,true);
			}
			else {
				// For example, with startEmptyOnTargetLevel 1, a target starting at level 0 gives
				// a full tree and one starting at level 1 or 2 gives an empty tree; with no target
				// the tree starts full.
				if((queryTarget != null)&&(queryTarget.startingLevel >= startEmptyOnTargetLevel))
					goToBodyState(BodyState.IdleEmpty,true);
				else
					goToBodyState(BodyState.IdleFull,true);
			}
		}


		/// <summary>
		/// Invalid is the field's default value, so the first call from initState never hits the
		/// early return and never runs the exit branch.
		/// </summary>
		public enum BodyState {
			Invalid,
			IdleEmpty,
			GatheringWater,
			IdleFull,
			DumpingWater
		}
		public enum StemState {
			Hidden,
			Displayed
		}
		public enum FlowerState {
			Close,
			ReadyToOpen,
			Open
		}
		BodyState bodyState;
		StemState stemState;
		FlowerState flowerState;
		bool userStuck;
		/// <summary>
		/// Set when a season activation is granted and cleared in onActivation, so further queries
		/// are discarded while one is pending.
		/// </summary>
		bool waitingActivation;
	#endregion Init



		/// <summary>
		/// With _instant, the animator jumps straight to its final state instead of playing
		/// transition triggers; initState and fixSyncError use this path.
		/// </summary>
		void goToBodyState(BodyState _state,bool _instant = false) {
			if(bodyState == _state)
				return;
			
			var prevState = bodyState;
			// The new state is stored before the exit and entry work, so coroutines that loop on
			// bodyState, such as the idle-empty feedback, see the change on their next check.
			bodyState = _state;

			switch(prevState) {
				case BodyState.GatheringWater: 
				case BodyState.DumpingWater: {
					registerSubject(false);
					Manager.main.player.ai.giveControlBack();
					collider.users.sendEvent(this,StuckOnPlatformEvent.State.Stop);
					userStuck = false;
					// Leaking stops only after a real dump; each stop and start is staggered by a
					// random 0 to 0.5 second delay.
					if( (!_instant) && prevState == BodyState.DumpingWater) {
						StartCoroutine( feedbackWithDelay(0,0.5f,bank.leakLeft,Mode.Stop) );
						StartCoroutine( feedbackWithDelay(0,0.5f,bank.leakCenterLeft,Mode.Stop) );
						StartCoroutine( feedbackWithDelay(0,0.5f,bank.leakCenter,Mode.Stop) );
						StartCoroutine( feedbackWithDelay(0,0.5f,bank.leakCenterRight,Mode.Stop) );
						StartCoroutine( feedbackWithDelay(0,0.5f,bank.leakRight,Mode.Stop) );

						StartCoroutine( feedbackWithDelay(0,0.5f,bank.leakStoppedLeft,Mode.StartWithCollision) );
						StartCoroutine( feedbackWithDelay(0,0.5f,bank.leakStoppedCenterLeft,Mode.StartWithCollision) );
						StartCoroutine( feedbackWithDelay(0,0.5f,bank.leakStoppedCenter,Mode.StartWithCollision) );
						StartCoroutine( feedbackWithDelay(0,0.5f,bank.leakStoppedCenterRight,Mode.StartWithCollision) );
						StartCoroutine( feedbackWithDelay(0,0.5f,bank.leakStoppedRight,Mode.StartWithCollision) );
						// The idle-full feedback set is stopped here, and this happens before the
						// IdleEmpty entry below starts the idle-empty set.
						playIdleFullFeedback(false);
					}
					break;
				}

			}

			switch(bodyState) {
				// Even on an instant entry the idle-empty loops are started; only the dumpingEnd
				// trigger is skipped.
				case BodyState.IdleEmpty: {
					writeArchive(true);
					if(!_instant) {
						animParams.setTrigger(AnimParams.dumpingEnd);
					}		
					playIdleEmptyFeedback();
					break;
				}
				case BodyState.IdleFull: {
					if(_instant)
						animParams.playState(AnimParams.idleFullState);
					else
						animParams.setTrigger(AnimParams.gatheringEnd);

					writeArchive(false);
					playIdleFullFeedback(true);
					break;
				}
				// Gathering and dumping both hide the stem and wait two seconds in their
				// coroutines before touching the target, while the player AI is held in Wait mode
				// until the exit branch gives control back.
				case BodyState.GatheringWater: {
					writeArchive(false);
					registerSubject(true);
					Manager.main.player.ai.beginControl(PlayerAI.Mode.Wait);
					StartCoroutine(gatherWater());
					break;
				}
				case BodyState.DumpingWater: {
					writeArchive(true);
					registerSubject(true);
					Manager.main.player.ai.beginControl(PlayerAI.Mode.Wait);
					StartCoroutine(dumpWater());
					break;
				}
			}
		}
		/// <summary>
		/// Fires the matching animator trigger only on an actual change.
		/// </summary>
		public void goToStemState(StemState _state) {
			if(stemState == _state)
				return;

			stemState = _state;
			switch (stemState) {
				case StemState.Hidden: {
					animParams.setTrigger(AnimParams.hideStem);
					break;
				}
				case StemState.Displayed: {
					animParams.setTrigger(AnimParams.displayStem);
					break;
				}
			}
		}

		/// <summary>
		/// ReadyToOpen plays no animation, so moving from ReadyToOpen to Close fires nothing;
		/// closeFlower fires only when leaving Open.
		/// </summary>
		public void goToFlowerState(FlowerState _state) {
			if(flowerState == _state)
				return;

			var prevState = flowerState;
			flowerState = _state;
			switch (flowerState) {
				case FlowerState.Close: {
					if( prevState == FlowerState.Open ) {
						animParams.setTrigger(AnimParams.closeFlower);
					}
					break;
				}
				case FlowerState.Open: {
					animParams.setTrigger(AnimParams.openFlower);
					break;
				}
				case FlowerState.ReadyToOpen: {
					break;
				}
			}
		}

		//fix syncing errors
		//happend to be met with keep released Yap and GPE
		//probably also when dynamically changing level programmatically - 6/20/16
		void fixSyncError() {
			// This runs only from the idle states and is skipped while the target is changing
			// level, so it never interrupts a gather or dump.
			bool isFull = bodyState == BodyState.IdleFull;
			if(queryTarget != null && !queryTarget.levelChangeInProgress()) {
				if(queryTarget.hasMultiLevel) {
					// These locals hold the negated target flags: a full tree on a target that
					// cannot take water snaps to empty, and an empty tree on a target that cannot
					// give water snaps to full.
					bool canAddWater = !queryTarget.canAddWater;
					bool canRemoveWater = !queryTarget.canRemoveWater;
					if(isFull && canAddWater) {
						goToBodyState(BodyState.IdleEmpty,true);
						return;
					}
					if(! isFull && canRemoveWater) {
						goToBodyState(BodyState.IdleFull,true);
						return;
					}
				}
				else {
					// For a single-level target the check uses the flags directly: full plus
					// removable water gives empty, and empty plus addable water gives full.
					if(isFull && queryTarget.canRemoveWater) {
						goToBodyState(BodyState.IdleEmpty,true);
						return;
					}
					if(! isFull && queryTarget.canAddWater) {
						goToBodyState(BodyState.IdleFull,true);
					}
				}
			}
		}


		void updateState() {
			switch (bodyState) {
				case BodyState.IdleEmpty:
				case BodyState.IdleFull: {
				fixSyncError();
				break;
			}
				case BodyState.GatheringWater: {
					// There is no null check here; these states are entered only from
					// YapActivation, which has already checked queryTarget.
					if( !queryTarget.canRemoveWater ) {
						goToBodyState(BodyState.IdleFull);
					}
					break;
				}
				case BodyState.DumpingWater: {
					if( !queryTarget.canAddWater ) {
						goToBodyState(BodyState.IdleEmpty);
					}
					break;
				}
			}
		}
	#endregion



	#region Event Listener
		/// <summary>
		/// Events are ignored without a target; Enter only prepares the flower, and opening it is
		/// left to RainTreeYapActivableGpe.Update.
		/// </summary>
		void IEventListener<TriggerData>.onEvent(TriggerData _data) {
			if(queryTarget == null)
				return;
			switch (_data.state) {
				case TriggerData.State.Enter: {
					if(flowerState == FlowerState.Close  ) {
						goToFlowerState(FlowerState.ReadyToOpen);
					}

				break;
				}
				case TriggerData.State.Exit: {
				if( flowerState == FlowerState.Open || flowerState == FlowerState.ReadyToOpen ) {
					goToFlowerState(FlowerState.Close);
				}
				break;
				}
			}
		}
	#endregion Event Listener

	#region IActivableGPE
		/// <summary>
		/// A season activation is requested only when the stem's current state differs from what
		/// onActivation would set for this season.
		/// </summary>
		ActivableGpeQueryResult IActivableGpe.queryActivation() {
			if(waitingActivation)
				return ActivableGpeQueryResult.Discard;

			Season _season = Manager.seasons.season;
			bool result = false;
			switch (_season) {
				case Season.Spring: {
					// In Spring, a full tree with a hidden stem asks to display it, and a tree
					// that is not full with a displayed stem asks to hide it; Summer applies the
					// same rule to empty.
					result =
						((bodyState == BodyState.IdleFull) && (stemState == StemState.Hidden)) ||  
						((bodyState != BodyState.IdleFull) && (stemState == StemState.Displayed))
						;
				break;
				}
				case Season.Summer: {
					result =
						((bodyState ==  BodyState.IdleEmpty) && (stemState == StemState.Hidden)) || 
						((bodyState != BodyState.IdleEmpty) && (stemState == StemState.Displayed) )
						;
				
					break;
				}
				case Season.Autumn:
				case Season.Winter: {
					// Autumn and Winter activations only ever hide the stem, so they are requested
					// only while it is displayed.
					result = (stemState == StemState.Displayed);
					break;
				}
			}
			if(result)  {
				waitingActivation = true;
				return ActivableGpeQueryResult.SeasonActivation;
			}
			return ActivableGpeQueryResult.Discard;
		}

		/// <summary>
		/// Non-season activators just clear the pending flag; the callback is always invoked.
		/// </summary>
		void IActivableGpe.onActivation(GpeActivator _activator, System.Action _activationDoneCallback) {
			waitingActivation = false;
			if(_activator.activationType == GpeActivator.ActivationType.Season) {
				switch(_activator.season) {
					case Season.Spring: {
						goToStemState( bodyState == BodyState.IdleFull ? StemState.Displayed : StemState.Hidden );
						break;
					}
					case Season.Summer: {
						goToStemState( bodyState == BodyState.IdleEmpty ? StemState.Displayed : StemState.Hidden);
						break;
					}
					default: {
						goToStemState(StemState.Hidden);		
						break;
					}
				}
			}
			_activationDoneCallback();
		}

		bool IActivableGpe.shouldCancelActivation(GpeActivator _activator) {
			return false;
		}
	#endregion IActivableGPE





		/// <summary>
		/// Acts only in the idle states, so a call during a gather or dump does nothing; for
		/// example, an empty tree gathers only if the target can give up water.
		/// </summary>
		public void YapActivation() {
			switch (bodyState) {
				case BodyState.IdleEmpty:  {
					if ( queryTarget != null && queryTarget.canRemoveWater ) {
						goToBodyState(BodyState.GatheringWater);
					}
					break;
				}
				case BodyState.IdleFull: {
					if ( queryTarget != null && queryTarget.canAddWater ) {
						goToBodyState(BodyState.DumpingWater);
					}
					break;
				}
			}
		}
	#endregion

	#region Gather
		/// <summary>
		/// Overwritten each time the gather effect starts, as totalLength / gatherDuration.
		/// </summary>
		public float gatherWaterSpeed = 8;
		public float gatherDuration = 1;

		/// <summary>
		/// Sweeps an inflated band along the straw from its far end back toward zero, repeating
		/// each gatherDuration seconds for as long as the tree stays in GatheringWater.
		/// </summary>
		IEnumerator gatherWaterEffect()		{
			var totalLength = strawRibbon.totalLength;
			var distMax = totalLength;
			strawProperty.inflateFactor = 0;
			strawProperty.distanceMinInflate = 0;
			strawProperty.distanceMaxInflate = 0;

			gatherWaterSpeed = totalLength / gatherDuration;
			while(bodyState == BodyState.GatheringWater) {
			//gather

				var elapsedTime = 0f;
				while(elapsedTime <= gatherDuration) {
					// Example: with a total length of 10 and t at 0.25, dist is 7.5, so the band
					// covers 5.5 to 7.5 and the inflate target is 0.19; once dist falls below 2,
					// the factor eases toward 0.
					var t = MathfExt.smooth(Mathf.Clamp01(elapsedTime / gatherDuration));
					var dt = Time.deltaTime;
					var dist = Mathf.Lerp(0,distMax,1 - t);
					var inflateTarget = dist < 2 ? 0 : 0.19f;
					strawProperty.inflateFactor = Math2d.interpolateTo(strawProperty.inflateFactor,inflateTarget,dt,6);
					strawProperty.distanceMinInflate = dist - 2;
					strawProperty.distanceMaxInflate = dist;
					// Changing the modifier fields has no visible effect until the provider is
					// asked to rebuild.
					strawPropertyProvider.requestRebuild();

					elapsedTime+= dt;
					yield return Wait.forNextFrame;
				}
			}
			gatherWaterEffectCorroutine = null;
		}

		/// <summary>
		/// Does nothing unless useCameraSubject is set; registering and unregistering both blend
		/// over cameraSubjectTime.
		/// </summary>
		private void registerSubject(bool _register) {
			if(useCameraSubject) {
				if(_register)
					Manager.camera.register(subject,false,cameraSubjectTime);
				else
					Manager.camera.unregister(subject,cameraSubjectTime);
			}
		}

		void playIdleEmptyFeedback() {
			StartCoroutine(idleEmptyRandomRepeatFeedback(bank.idleEmptyCenter));
			StartCoroutine(idleEmptyRandomRepeatFeedback(bank.idleEmptyCenterLeft));
			StartCoroutine(idleEmptyRandomRepeatFeedback(bank.idleEmptyCenterRight));
			StartCoroutine(idleEmptyRandomRepeatFeedback(bank.idleEmptyLeft));
			StartCoroutine(idleEmptyRandomRepeatFeedback(bank.idleEmptyRight));
		}

		/// <summary>
		/// Starts or stops the five idle-full controllers, each after its own random delay of 0 to
		/// 0.5 seconds.
		/// </summary>
		void playIdleFullFeedback(bool _play) {
			if(_play) {
				StartCoroutine(feedbackWithDelay(0,0.5f,bank.idleFullCenter,Mode.StartWithCollision) );
				StartCoroutine(feedbackWithDelay(0,0.5f,bank.idleFullCenterLeft,Mode.StartWithCollision) );
				StartCoroutine(feedbackWithDelay(0,0.5f,bank.idleFullCenterRight,Mode.StartWithCollision) );
				StartCoroutine(feedbackWithDelay(0,0.5f,bank.idleFullLeft,Mode.StartWithCollision) );
				StartCoroutine(feedbackWithDelay(0,0.5f,bank.idleFullRight,Mode.StartWithCollision) );

			}
			else {
				StartCoroutine(feedbackWithDelay(0,0.5f,bank.idleFullCenter,Mode.Stop) );
				StartCoroutine(feedbackWithDelay(0,0.5f,bank.idleFullCenterLeft,Mode.Stop) );
				StartCoroutine(feedbackWithDelay(0,0.5f,bank.idleFullCenterRight,Mode.Stop) );
				StartCoroutine(feedbackWithDelay(0,0.5f,bank.idleFullLeft,Mode.Stop) );
				StartCoroutine(feedbackWithDelay(0,0.5f,bank.idleFullRight,Mode.Stop) );

			}
		}

		/// <summary>
		/// Each loop ends at its next check after bodyState leaves IdleEmpty.
		/// </summary>
		IEnumerator idleEmptyRandomRepeatFeedback(FeedbackController _controller) {
			while(bodyState == BodyState.IdleEmpty) {
				feedback(_controller,Mode.StartRandomLoopWithCollision);
				// With integer arguments, Random.Range excludes the maximum, so this wait is
				// always one second.
				yield return Wait.forSeconds(UnityEngine.Random.Range(1,2));
			}
		}


		/// <summary>
		/// Wraps the tree's Animator so the state machines work only with precomputed hashes.
		/// </summary>
		[Serializable]
		public class AnimParams {
			public Animator animator;

			public void setTrigger(int _hash) {
				animator.SetTrigger(_hash);
			}

			public void playState(int _hash) {
				animator.Play(_hash);
			}

			/// <summary>
			/// This is a state name used with playState; the other hashes are trigger names.
			/// </summary>
			public static readonly int idleFullState = Animator.StringToHash("idle full");
			public static readonly int bounceTrigger = Animator.StringToHash("bounce");
			public static readonly int gatheringStart = Animator.StringToHash("gatherStart");
			public static readonly int gatheringEnd = Animator.StringToHash("gatherEnd");
			public static readonly int dumpingStart = Animator.StringToHash("dumpingStart");
			public static readonly int dumpingEnd = Animator.StringToHash("dumpingEnd");
			public static readonly int hideStem = Animator.StringToHash("hideStem");
			public static readonly int displayStem = Animator.StringToHash("displayStem");
			public static readonly int openFlower = Animator.StringToHash("openFlower");
			public static readonly int closeFlower = Animator.StringToHash("closeFlower");
		}

		/// <summary>
		/// Runs after the stem hides; updateState ends the gather once removeWater leaves the
		/// target unable to give more.
		/// </summary>
		IEnumerator gatherWater() {
			goToStemState(StemState.Hidden);
			yield return Wait.forSeconds(2);
			animParams.setTrigger(AnimParams.gatheringStart);
			gatherWaterEffectCorroutine = StartCoroutine(gatherWaterEffect());
			queryTarget.removeWater();
		}

		/// <summary>
		/// Leak feedback starts before the target receives water; it is stopped in goToBodyState
		/// when DumpingWater is left.
		/// </summary>
		IEnumerator dumpWater() {
			goToStemState(StemState.Hidden);
			yield return Wait.forSeconds(2);
			StartCoroutine(feedbackWithDelay(0,0.5f,bank.leakLeft,Mode.StartWithCollision) );
			StartCoroutine(feedbackWithDelay(0,0.5f,bank.leakCenterLeft,Mode.StartWithCollision) );
			StartCoroutine(feedbackWithDelay(0,0.5f,bank.leakCenter,Mode.StartWithCollision) );
			StartCoroutine(feedbackWithDelay(0,0.5f,bank.leakCenterRight,Mode.StartWithCollision) );
			StartCoroutine(feedbackWithDelay(0,0.5f,bank.leakRight,Mode.StartWithCollision) );

			animParams.setTrigger(AnimParams.dumpingStart);
			queryTarget.addWater();
		}

	#endregion Gather

	#region Feedback

		enum Mode {
			Start,
			StartWithCollision,
			StartRandomLoopWithCollision, //not impelmentd yet
			Stop
		}

		/// <summary>
		/// A single instance is reused, with its sender and plane overwritten before each send.
		/// </summary>
		readonly FeedbackCollisionPlaneEvent collisionPlaneEvent = new FeedbackCollisionPlaneEvent();

		/// <summary>
		/// Random.Range with float arguments gives a delay anywhere between _delayMin and
		/// _delayMax.
		/// </summary>
		IEnumerator feedbackWithDelay(float _delayMin,float _delayMax,FeedbackController _feedback,Mode _mode) {
			var delay = UnityEngine.Random.Range(_delayMin,_delayMax);
			yield return Wait.forSeconds(delay);
			feedback(_feedback,_mode);

		}

		void feedback(FeedbackController _feedback,Mode _mode) {
			switch (_mode) {
				case Mode.Start: {
					feedbackPlayer.play(_feedback);
					break;
				}
				// The collision event is sent only when a target exists, and it carries the
				// target's collision plane.
				case Mode.StartWithCollision: {
					feedbackPlayer.play(_feedback);
					var plane = queryTarget;
					if(plane != null) {
						collisionPlaneEvent.sender = this;
						collisionPlaneEvent.collisionPlane = plane.collisionPlane;
						feedbackPlayer.sendEvent(_feedback,collisionPlaneEvent);
					}

					break;
				}
				case Mode.StartRandomLoopWithCollision: {
					break;
				}
				case Mode.Stop: {
					feedbackPlayer.stop(_feedback,false);
					break;
				}
			}
		}
	#endregion Feedback

	#region straw
		public ZaltaTia.MaterialModifier.MaterialPropertyBlockProvider strawPropertyProvider;
		public RainTreeModifier strawProperty;
		public Ribbon strawRibbon;

		/// <summary>
		/// Holds the handle of the running straw effect; gatherWaterEffect clears it when its loop
		/// ends.
		/// </summary>
		private Coroutine gatherWaterEffectCorroutine;
		/// <summary>
		/// Safe to call repeatedly, because the handle is cleared after the first stop.
		/// </summary>
		void stopStrawCoroutine() {
			if(gatherWaterEffectCorroutine == null)
				return;
			StopCoroutine(gatherWaterEffectCorroutine);
			gatherWaterEffectCorroutine = null;
		}
	#endregion

	#region stick
		/// <summary>
		/// Every stick event plays the bounce trigger, whatever its content.
		/// </summary>
		void IStickEventListener.onEvent(StickEvent _event) {
			animParams.setTrigger(AnimParams.bounceTrigger);
		}

	#endregion

	#region propertyref	
		/// <summary>
		/// These read-only flags let RainTreeYapActivableGpe check the tree's states.
		/// </summary>
		public bool isFull {
			get {
				return bodyState == BodyState.IdleFull;
			}
		}
		public bool isEmpty {
			get {
				return bodyState == BodyState.IdleEmpty;
			}
		}
		public bool isStemDisplayed {
			get {
				return stemState == StemState.Displayed;
			}
		}
		public bool isFlowerReadyToOpen {
			get {
				return flowerState == FlowerState.ReadyToOpen;
			}
		}
		public bool isStemHidden {
			get {
				return stemState == StemState.Hidden;
			}
		}
		public bool isFlowerClosed {
			get {
				return flowerState == FlowerState.Close;
			}
		}
	#endregion
	}

	/// <summary>
	/// Handles the Yap activation of a RainTree: it requests activation when the tree can act,
	/// opens the flower while that activation is pending, then closes it and triggers the water
	/// transfer.
	/// </summary>
	public abstract class RainTreeYapActivableGpe:BaseMonoBehaviour,IActivableGpe {
		public RainTree mainsScript;

		public GpeActivatorReceiver receiver;
	#region IActivableGpe
		private bool waitingActivation;
		/// <summary>
		/// Spring requires a full tree and Summer an empty one, while Autumn and Winter never
		/// qualify; the stem must also be displayed and the flower ready to open.
		/// </summary>
		ActivableGpeQueryResult IActivableGpe.queryActivation() {
			if(waitingActivation)
				return ActivableGpeQueryResult.Discard;

			Season _season = Manager.seasons.season;
			bool result = false;
			switch (_season) {
				case Season.Spring: {
					result = mainsScript.isFull;
					break;
				}
				case Season.Summer: {
					result = mainsScript.isEmpty;
					break;
				}
				case Season.Autumn:
				case Season.Winter: {
					result = false;
					break;
				}
			}
			// These conditions match the states that Spring and Summer season activations leave
			// behind, which display the stem on a full or empty tree respectively.
			result = result && mainsScript.isStemDisplayed && mainsScript.isFlowerReadyToOpen;
			if(!result) {
				return ActivableGpeQueryResult.Discard;
			}
			waitingActivation = true;
			return ActivableGpeQueryResult.YapActivation;
		}

		/// <summary>
		/// The flower is closed first, and the animator's closeFlower trigger fires only if the
		/// flower had reached Open.
		/// </summary>
		void IActivableGpe.onActivation(GpeActivator _activator, Action _activationDoneCallback) {
			waitingActivation = false;
			mainsScript.goToFlowerState(RainTree.FlowerState.Close);
			mainsScript.YapActivation();
			_activationDoneCallback();
		}

		/// <summary>
		/// A pending Yap activation is dropped, with its flag cleared, as soon as the stem hides or
		/// the flower closes.
		/// </summary>
		bool IActivableGpe.shouldCancelActivation(GpeActivator _activator) {
			if(_activator.activationType == GpeActivator.ActivationType.Yap) {
				if(mainsScript.isStemHidden || mainsScript.isFlowerClosed) {
					waitingActivation = false;
					return true;
				}
			}
			return false;
		}
	#endregion IActivableGpe

	#region Events
		/// <summary>
		/// The flower opens only while the tree is ready, the receiver has a pending activation and
		/// the activator is on the receiver.
		/// </summary>
		protected override void Update() {
			dummy_Update();
			if( mainsScript.isFlowerReadyToOpen && receiver.isPendingActiation() && receiver.activator.isOnReceiver() ) {
				mainsScript.goToFlowerState(RainTree.FlowerState.Open);
			}
		}
	#endregion
	}
}
