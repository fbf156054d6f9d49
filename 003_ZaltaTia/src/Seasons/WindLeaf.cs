/*
 * Drives a wind leaf through a state machine: it hangs unborn, appears or grows on a spawner,
 * falls to the floor found by a downward shape cast, and waits on the ground until a wind carries
 * it along a spline. From there it hovers or falls again; it can also sit on a platform and slide
 * off along a cinematic path, or be moved by a cutscene. Start reads the archive to choose the
 * first state, and Grounded and AttachedToPlatform write position and rotation back into it. Wind,
 * yap and detach events are routed through the owner to the current state. Season ends are routed
 * the same way, and a season in dieMask fades the leaf out and destroys it.
 */
using Boomlagoon.Json;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using Steamworks;
using Swing;
using ZaltaTia;
using Swing.Farseer.Stick;
using Swing.Geometry;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Animator = UnityEngine.Animator;

namespace ZaltaTia.Seasons {
	/// <summary>
	/// Events that only some states handle are forwarded to the current state through a cast, and
	/// states reach shared data such as attractor, collider and archive through their owner.
	/// </summary>
	public abstract class WindLeaf:BaseMonoBehaviour, 
	IEventListener<WindStim>, 
	IEventListener<BaseYapStim>, 
	IEventListener<DetachEvent>,
	IArchiveClient,
	ICutsceneCursorMove,
	ISeasonTransitionEndListener
	{
		//the only persistent archive data of windLeaf
		public enum ArchiveState{
			/// <summary>
			/// Invalid is the enum's first member and so the default of a fresh ArchiveData; Start
			/// treats it the same as having no archive.
			/// </summary>
			Invalid,
			Grounded,
			AttachedToPlatform
		}
		
		#region archive
		
		public struct ArchiveData {
			public ArchiveState archiveState;
			public Vector2 position;
			public Vector3 eulerAngle;
			
			public JsonObject toJson(){
				return new JsonObject{
					{"__type", (JsonValue)"WindLeaf_ArchiveData"},
					{"archiveState", (JsonValue)archiveState},
					{"position", (JsonValue)position},
					{"eulerAngle", (JsonValue)eulerAngle},
				};
			}
			
			public static implicit operator JsonValue(ArchiveData value) {
				return new JsonValue(value.toJson());
			}
			
			/// <summary>
			/// Keys missing from the JSON leave the field as it was, so a value built by the
			/// implicit operator below keeps Invalid and zero vectors for them; archiveState is
			/// read through an int cast.
			/// </summary>
			public void fromJson(JsonObject _json){
				JsonValue v;
				if(_json.TryGetValue("archiveState", out v)) {
					archiveState = (ArchiveState)(int)v;
				}
				if(_json.TryGetValue("position", out v)) {
					position = v;
				}
				if(_json.TryGetValue("eulerAngle", out v)) {
					eulerAngle = v;
				}
			}
			
			/// <summary>
			/// Always starts from a default struct, so nothing carries over from an earlier value.
			/// </summary>
			public static implicit operator ArchiveData(JsonValue value) {
				ArchiveData ret = new ArchiveData();
				ret.fromJson(value.Object);
				return ret;
			}
		}
		
		class Archive: PersistentArchive<ArchiveData> {}
		readonly Archive archive = new Archive();
		BaseArchive IArchiveClient.archive { get { return archive; } }
		/// <summary>
		/// Snapshots the live transform, so it must run after the transform has been placed;
		/// Grounded restores from the archive before calling it.
		/// </summary>
		void writeArchive(ArchiveState _state) {
			archive.persistent.archiveState = _state;
			archive.persistent.position = transform.position2d();
			archive.persistent.eulerAngle = transform.rotation.eulerAngles;
		}
		#endregion
	
		[SerializeField]
		private StateList states;
		/// <summary>
		/// Read by StateFall: when true the landing angle follows the floor edge normal, otherwise
		/// the leaf lands at angle 0.
		/// </summary>
		public bool useFloorNormalToLand = true;

		/// <summary>
		/// Winter break the windleafs..
		/// </summary>
		public SeasonMask dieMask = SeasonMask.Winter;

		/// <summary>
		/// When set, the leaf calls spawner.detach when a yap knocks it off while growing and again
		/// before it is destroyed.
		/// </summary>
		public WindLeafSpawner spawner { get; set; }
		public enum StartState{
			AttachedToPlatform,
			Grounded,
			UnbornOnSpawner,
			GrownOnSpawner,
			ControlledByCutscene,
		}
		/// <summary>
		/// Only the default first state; a valid archive overrides it in Start with Grounded or
		/// AttachedToPlatform.
		/// </summary>
		public StartState startState;
		public AnimationCollider collider;
		public StickOnShape stick;
		/// <summary>
		/// Clamps the flight angle in StateWindFly before the rotation wobble is added.
		/// </summary>
		public Angle maxAngle;
		/// <summary>
		/// Set when a WindStim enters and cleared by any other stim state; Grounded polls it, and
		/// the fly states copy it when they are entered.
		/// </summary>
		private Wind attractor = null;

		[Serializable]
		public class AnimatorParameters{
			public Animator animator;
			public static readonly int flyingHash = Animator.StringToHash("flying");
			public bool flying {
				get { return animator.GetBool(flyingHash); }
				set { animator.SetBool(flyingHash, value); }
			}
			public static readonly int unbornHash = Animator.StringToHash("unborn trigger");
			public static readonly int fallingHash = Animator.StringToHash("falling trigger");
			public static readonly int appearHash = Animator.StringToHash("appear trigger");
			public static readonly int growHash = Animator.StringToHash("grow trigger");
			public static readonly int attachedInWindHash = Animator.StringToHash("attached in wind");
			public bool attachedInWind {
				get { return animator.GetBool(attachedInWindHash); }
				set { animator.SetBool(attachedInWindHash, value); }
			}
			public void setTriggerUnborn() { animator.SetTrigger(unbornHash); }
			public void setTriggerFalling() { animator.SetTrigger(fallingHash); }
			public void setTriggerGrow() { animator.SetTrigger(growHash); }
			public void setTriggerAppear() { animator.SetTrigger(appearHash); }
			/// <summary>
			/// Compares the current animator state on the given layer against a state name hash.
			/// </summary>
			public bool isInState(int _stateHash, int _layerIndex = 0) {
				var state = animator.GetCurrentAnimatorStateInfo(_layerIndex);
				return state.isName(_stateHash);
			}
		}
		public AnimatorParameters animatorParameter;
		public Swing.PatchAnimation.PuppetPartRenderer patchSpriteRenderer;

		/// <summary>
		/// Used only to hand the owner to every state in initStates.
		/// </summary>
		[NonSerialized] private WindLeaf.State[] stateArray;

		/// <summary>
		/// Reused by StateFall to read the normal of the edge the cast hit.
		/// </summary>
		readonly Swing.Farseer.Stick.StickEdge
			collisionEdgeHelper = new Swing.Farseer.Stick.StickEdge();

		[Serializable]
		protected class StateList{
			public StateUnborn unBorn;
			public StateBorn born;
			public StateGrow grow;
			public StateGrounded grounded;
			public StateWindFly windFly;
			public StateFall fall;
			public StateWindStationaryFly stationaryFly;
			public StateAttachedToPlatform attachedToPlatform;
			public StateDetachFromPlatform detachFromPlatform;
			public StateControlledByCutscene controlledByCutscene;
			
			/// <summary>
			/// Reset to 0 on each transition and advanced in update.
			/// </summary>
			public float currentStateTimer { get; private set; }

			private State m_previous = null;
			/// <summary>
			/// Must be set through setFirstState before the current setter or update is used, since
			/// both dereference it.
			/// </summary>
			[NotNull]private State m_current = null;




			
			[NotNull]
			public State current {
				get {
					return m_current;
				}
				// Assigning the state already current does nothing, so onStateEnter is not rerun.
				// The order is: exit the old state, reset the timer, record previous, then enter
				// the new one. A transition made inside onStateEnter therefore sees the new state
				// already current.
				set {
					DebugExt.AssertException(value != null, "don't set currentState to null!");
					if(m_current == value) {
						return;
					}
					m_current.onStateExit();
					currentStateTimer = 0;
					m_previous = m_current;
					m_current = value;
					m_current.onStateEnter();
				}
			}
			
			public State previous {
				get { return m_previous; }
			}

			/// <summary>
			/// Call one for update.
			/// </summary>
			/// <param name="_dt">Delta Time</param>
			internal void update(float _dt) {
				// The state updates before the timer grows. If it switches state during this call,
				// the timer is reset to 0 and then gets this frame's _dt, so the new state starts
				// at one frame rather than zero.
				current.onStateUpdate(_dt);
				currentStateTimer += _dt;
			}
			
			
			
			/// <summary>
			/// Call to set the first state. Calling manually m_current = initial_state will not call onStateEnter crashing the game.
			/// </summary>
			public void setFirstState([NotNull] State _state) {
				// Skips onStateExit and leaves previous null; StateGrow relies on that null to
				// skip its grow trigger when it is the first state.
				m_current = _state;
				m_current.onStateEnter();
			}
		}

		/// <summary>
		/// Must run before any state is entered, because states reach the leaf only through the
		/// owner set here.
		/// </summary>
		private void initStates() {
			stateArray = new State[] {
				states.grow,
				states.grounded,
				states.windFly,
				states.fall,
				states.unBorn,
				states.born,
				states.stationaryFly,
				states.attachedToPlatform,
				states.detachFromPlatform,
				states.controlledByCutscene,
			};
			foreach(var s in stateArray) {
				s.init(this);
			}
		}
		/// <summary>
		/// Season registration is paired with unregistration in OnDisable, so a disabled leaf gets
		/// no season callbacks.
		/// </summary>
		protected override void OnEnable() {
			dummy_OnEnable();
			registerCallback();
		}
		
		protected override void OnDisable() {
			dummy_OnDisable();
			unregisterCallback();
		}
		protected override void Start() {
			dummy_Start();
			initStates();
			
			var st = startState;
			//analyse the archive and possibly override the startState
			bool arValid = archive.hasPersistent && archive.persistent.archiveState != ArchiveState.Invalid;
			if(arValid) {
				switch(archive.persistent.archiveState) {
					case ArchiveState.AttachedToPlatform:
						st = StartState.AttachedToPlatform;
						break;
					case ArchiveState.Grounded:
						st = StartState.Grounded;
						break;
				}
			}
			
			switch(st) {
				case StartState.ControlledByCutscene:
					states.setFirstState(states.controlledByCutscene);
					break;
				case StartState.AttachedToPlatform:
					states.setFirstState(states.attachedToPlatform);
					break;
				case StartState.Grounded:
					// With an archive, Grounded restores the saved pose. Without one, the leaf
					// enters grow and at once switches to fall, so it drops to whatever floor the
					// cast finds below its placed position.
					if(arValid) {
						states.grounded.param.fromArchive = true;
						states.setFirstState(states.grounded);
					} else {
						states.setFirstState(states.grow);
						states.current = states.fall;
					}
					break;
				case StartState.GrownOnSpawner:
					states.setFirstState(states.grow);
					break;
				case StartState.UnbornOnSpawner:
					states.setFirstState(states.unBorn);
					break;
			}
			
			// Taken after the first state is entered, so it includes any position restored from
			// the archive; reset returns here.
			startPos = transform.position;
		}

		protected override void Update () {
			dummy_Update();
			states.update(Time.deltaTime);
		}
		

		#region event
		void IEventListener<WindStim>.onEvent(WindStim _data) {
			// A stim in any state other than Enter clears the attractor, whichever wind sent it.
			attractor = _data.state == StimEventState.Enter ? _data.wind : null;
		}
		/// <summary>
		/// Among the states defined here, only StateGrow handles this stim; other states ignore it.
		/// </summary>
		void IEventListener<BaseYapStim>.onEvent(BaseYapStim _stim) {
			var t = states.current as IEventListener<BaseYapStim>;
			if(t != null) t.onEvent(_stim);
		}
		/// <summary>
		/// Among the states defined here, only StateAttachedToPlatform reacts, by starting the
		/// slide off the platform.
		/// </summary>
		void IEventListener<DetachEvent>.onEvent(DetachEvent _event) {
			var t = states.current as IEventListener<DetachEvent>;
			if(t != null) t.onEvent(_event);
		}
		#endregion

		#region cutscene
		void ICutsceneCursorMove.onMoveBegin(CutsceneCursorMoveData _data) {}
		void ICutsceneCursorMove.onMoveEnd(CutsceneCursorMoveData _data) {}
		/// <summary>
		/// Maps progress through moveRange to a distance along the ribbon, then eases the motion
		/// within the node that contains it. For example, distance 12 on a node spanning 10 to 20
		/// gives t = 0.2 before smoothing. If no node contains the distance, the leaf stays where
		/// it is.
		/// </summary>
		void ICutsceneCursorMove.onMove(CutsceneCursorMoveData _data, float _moveProgress01) {
			var len = _data.path.ribbon.totalLength;
			var distance = _data.moveRange.lerp(_moveProgress01) * len;
			foreach(var node in _data.path.ribbon.nodes) {
				if(node.startDist <= distance && distance <= node.endDist) {
					var t = (distance - node.startDist) / (node.endDist - node.startDist);
					t = MathfExt.smooth(t);
					var actualDistance = Mathf.Lerp(node.startDist, node.endDist, t);
					Vector2 pos = _data.path.getWorldPosAtDistance(actualDistance);
					transform.position2d(pos);
					return;
				}
			}
		}
		#endregion

		#region season
		private void registerCallback() {
			Manager.seasons.register((ISeasonTransitionEndListener)this);
		}
		private void unregisterCallback() {
			Manager.seasons.unregister((ISeasonTransitionEndListener)this);
		}

		/// <summary>
		/// The current state hears about the transition before the die check, so it can react even
		/// if the leaf is about to fade out.
		/// </summary>
		void ISeasonTransitionEndListener.onSeasonTransitionEnd(Season _from, Season _to) {
			states.current.onSeasonTransitionEnd(_from, _to);
			if(dieMask.hasFlag(_to)) {
				startDieSequence();
			}
		}
		#endregion

		#region die
		Coroutine dieCoroutine = null;

		/// <summary>
		/// A second request while a fade is already running is ignored.
		/// </summary>
		void startDieSequence(){
			if(dieCoroutine != null)
				return;
			dieCoroutine = StartCoroutine(dieSequence(0.5f));
		}
		/// <summary>
		/// Turns the collider off, then drives the appear level from 1 down to 0 over the duration.
		/// With 0.5 s, the level is 0.5 after 0.25 s. The final frame writes 0 before the object is
		/// destroyed.
		/// </summary>
		IEnumerator dieSequence(float _duration){
			bool done = false;
			float timeLeft = _duration;
			colliderEnabled(false);
			while(!done){
				timeLeft -= Time.deltaTime;
				if(timeLeft < 0){
					done = true;
					timeLeft = 0;
				}
				setAppearLerpFactor(timeLeft/_duration);
				yield return null;
			}
			dieCoroutine = null;
			destroy();
		}
		
		/// <summary>
		/// Detaches from the spawner and turns the collider off, which sends Stop to stuck users,
		/// before the GameObject is destroyed.
		/// </summary>
		void destroy(){
			if(spawner){
				spawner.detach(this);
			}
			colliderEnabled(false);
			Destroy(gameObject);
		}

		void setAppearLerpFactor(float _value){
			// Writes _AppearLevel into the puppet part's property block; 1 is the level a fade
			// starts from and 0 the level it ends at.
			patchSpriteRenderer.materialPropertyBlock.SetFloat(ShaderID._AppearLevel,_value);
		}
		
	#endregion
	
	#region collider
		bool hasSomethingStickedTo { get {
			return collider.users.Count > 0;
		} }
		/// <summary>
		/// Does nothing if the collider is already in the requested state. When disabling, Stop is
		/// sent to stuck users before the collider goes off. With _animatedOffset the actual switch
		/// happens inside the coroutine.
		/// </summary>
		void colliderEnabled(bool _enabled, bool _animatedOffset = false){

			if(collider.enabled != _enabled) {
				//first: notify the event
				if(!_enabled)
					collider.users.sendEvent(this, StuckOnPlatformEvent.State.Stop);

				if(_animatedOffset)
					StartCoroutine(animateCollisionOffset(_enabled));
				else
					collider.enabled = _enabled;
			}
		}
		
		/// <summary>
		/// Enabling turns the collider on at once and grows extrusion from -0.8 to 0 over 0.2 s,
		/// for example -0.4 at 0.1 s. Disabling shrinks it from 0 to -0.8 and only turns the
		/// collider off at the end.
		/// </summary>
		IEnumerator animateCollisionOffset(bool _enable){
			float from = _enable ? -0.8f : 0;
			float to = _enable ? 0 : -0.8f;
			collider.extrusion = -0.8f;
			if(_enable){
				collider.enabled = true;
			}
			
			float time = 0;
			while(time <= 0.2f){
				time += Time.deltaTime;
				float t = Mathf.Clamp01(time/0.2f);
				collider.extrusion = Mathf.Lerp(from,to,t);
				yield return Wait.forNextFrame;
			}
			collider.extrusion = to;
			collider.enabled = _enable;
		}
		#endregion

		/// <summary>
		/// Releases stuck users, forces the grounded state, then puts the leaf back at startPos
		/// with angle 0.
		/// </summary>
		void reset(){
			collider.users.sendEvent(this, StuckOnPlatformEvent.State.Stop);
			states.current = states.grounded;
			transform.position = startPos;
			transform.angle(0);
		}

		private Vector3 startPos;

		/// <summary>
		/// States are serialized fields of StateList and have no owner until init runs.
		/// </summary>
		[Serializable]
		protected abstract class State{
			//1. Use OnEnter for state init. Contained values should be reinitialized as soon as onEnter
			//	 Avoid Fields in state and use structs if needed. ast onEnter initialized will not grant consistence when re-entering the state.
			public void init(WindLeaf _owner) {
				owner = _owner;
			}
			protected WindLeaf owner { get; private set; }
			public virtual void onSeasonTransitionEnd(Season _from, Season _to) {}
			public virtual void onStateEnter() {}
			public virtual void onStateExit() {}
			public virtual void onStateUpdate(float _dt) {}
		}
		[Serializable]
		protected class StateUnborn:State{
			/// <summary>
			/// Turns the collider off and sets the appear level to 1, the same level a die fade
			/// starts from.
			/// </summary>
			public override void onStateEnter() {
				base.onStateEnter();
				owner.colliderEnabled(false);
				owner.animatorParameter.setTriggerUnborn();
				owner.setAppearLerpFactor(1);
			}
			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				// Becomes born only once no season transition is running and the season is not
				// winter.
				if(!Manager.seasons.isTransitioning && !Manager.seasons.season.isWinter())
					owner.states.current = owner.states.born;
			}
		}
		[Serializable]
		protected class StateBorn:State{

			public override void onStateEnter() {
				base.onStateEnter();
				owner.animatorParameter.setTriggerAppear();
			}
			
			/// <summary>
			/// Waits for summer, outside a transition, before growing.
			/// </summary>
			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);
				if(Manager.seasons.isTransitioning){ return; }
				if(Manager.seasons.season.isSummer()) {
					owner.states.current = owner.states.grow;
				}
			}
		}
		[Serializable]
		protected class StateGrow:State ,IEventListener<BaseYapStim>{
			/// <summary>
			/// The grow trigger fires only when another state came first; as the very first state,
			/// grow does not play it.
			/// </summary>
			public override void onStateEnter() {
				base.onStateEnter();
				owner.colliderEnabled(false);
				if(owner.states.previous != null)
					owner.animatorParameter.setTriggerGrow();
			}
			public override void onSeasonTransitionEnd(Season _from, Season _to)	{
				base.onSeasonTransitionEnd(_from, _to);
				// The leaf is flagged as attached in wind only when a transition ends in autumn.
				owner.animatorParameter.attachedInWind = _to.isAutumn();
			}
			
			/// <summary>
			/// A yap knocks the growing leaf off: it leaves the spawner, clears the wind flag, and
			/// falls.
			/// </summary>
			void IEventListener<BaseYapStim>.onEvent(BaseYapStim _stim) {
				if(owner.spawner) owner.spawner.detach(owner);
				owner.animatorParameter.attachedInWind = false;
				owner.states.current = owner.states.fall;
			}
		}
		[Serializable]
		protected class StateGrounded: State {
			public struct Params{
				public bool fromArchive;
			}
			public Params param;
			public override void onStateEnter() {
				base.onStateEnter();
				// fromArchive is consumed once, so a later return to grounded keeps the current
				// pose instead of jumping back to the saved one.
				if(param.fromArchive) {
					param.fromArchive = false;
					owner.transform.position2d(owner.archive.persistent.position);
					owner.transform.eulerAngles = owner.archive.persistent.eulerAngle;
				}
				owner.writeArchive(ArchiveState.Grounded);
				// Uses a direct switch rather than the animated one; the collider is already on
				// when arriving from fall.
				owner.colliderEnabled(true);
				owner.collider.users.sendEvent(owner, StuckOnPlatformEvent.State.Stop);
			}

			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);
				
				//look for nearest fly start
				if(owner.attractor && owner.attractor.attract) {
					var spline = owner.attractor.spline;
					var localPos = spline.transform.InverseTransformPoint(owner.transform.position);
					var res = owner.attractor.spline.getClosestPoint(localPos);
					float dist = spline.getDistanceAtEdgeT(res.index,res.edgeT);
					// The leaf takes off only if its closest point on the spline lies before 95
					// percent of its length. With a length of 20, that point must be under 19
					// units along the spline, so leaves near the end of a wind stay on the ground.
					if(dist < owner.attractor.spline.totalLength * 0.95f) {
						owner.states.current = owner.states.windFly;
					}					
				}
			}
		}

		[Serializable]
		protected class StateAttachedToPlatform: State ,IEventListener<DetachEvent> {
			/// <summary>
			/// Archives the platform state and keeps the collider off while attached.
			/// </summary>
			public override void onStateEnter() {
				base.onStateEnter();
				owner.writeArchive(ArchiveState.AttachedToPlatform);
				owner.colliderEnabled(false);
			}
			
			
			void IEventListener<DetachEvent>.onEvent(DetachEvent _event) {
				owner.states.current = owner.states.detachFromPlatform;
			}
		}
				
		[Serializable]
		protected class StateControlledByCutscene: State {
			public override void onStateEnter() {
				base.onStateEnter();
				owner.colliderEnabled(false);
			}
		}
		[Serializable]
		protected class StateDetachFromPlatform: State {
			public CinematicPath detachPath;
			public float fallSpeed = 5;
			
			/// <summary>
			/// Starts the slide at the path distance closest to the leaf and records the gap
			/// between the path and the leaf.
			/// </summary>
			public override void onStateEnter() {
				base.onStateEnter();
				owner.colliderEnabled(false);
				var ownerPos = owner.transform.position2d();
				distance = detachPath.getClosestDistance(ownerPos);
				offsetToPath = detachPath.getWorldPos2dAtDistance(distance) - ownerPos;
			}
			
			Vector2 offsetToPath;
			float distance;
			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);
				this.offsetToPath = Math2d.interpolateTo(offsetToPath, Vector2.zero,_dt,3);
				
				// Moves fallSpeed units per second along the path; with the default 5 and a path
				// length of 10, the leaf reaches the end in 2 s and then falls.
				distance += _dt * fallSpeed;
				var len = detachPath.ribbon.totalLength;
				var pos = getPosition();
				owner.transform.up = Math2d.interpolateTo(owner.transform.up, Vector3.up, _dt,3);
				owner.transform.position2d(pos);
				if(distance >= len) {
					owner.states.current = owner.states.fall;
				}
			}

			/// <summary>
			/// Eases motion within the node that contains the distance; if none contains it, the
			/// leaf is placed at the path end.
			/// </summary>
			Vector2 getPosition() {
				var nodes = detachPath.ribbon.nodes;
				foreach(var node in nodes) {
					if(node.startDist <= distance && distance <= node.endDist) {
						//interpolation
						var t = (distance - node.startDist) / (node.endDist - node.startDist);
						t = MathfExt.smooth(t);
						var actualDistance = Mathf.Lerp(node.startDist, node.endDist, t);
						Vector2 pos = detachPath.getWorldPosAtDistance(actualDistance);
						return pos;
					}
				}

				return detachPath.getWorldPosAtDistance(detachPath.ribbon.totalLength);
			}
		}
		[Serializable]
		protected class StateFall:State{
			public float speed = 1;
			
			Vector2 startPos, endPos;
			Angle startAngle, endAngle;
			
			float timeLeft;
			float time;
			public override void onStateEnter() {
				base.onStateEnter();
				// The collider is kept on while something is stuck to the leaf, so that rider is
				// not dropped at take-off.
				if(!owner.hasSomethingStickedTo) owner.colliderEnabled(false);
				owner.animatorParameter.setTriggerFalling();
				startPos = owner.transform.position2d();
				var vStart = owner.stick.transform.position2d();
				// Casts the stick shape straight down 30 units. The landing point is the hit
				// position plus the leaf's offset from the stick, so the leaf keeps that offset.
				Vector2 vEnd = vStart - Vector2.up * 30;
				Vector2 offset = startPos - vStart;
				//customExludingCallback will callback whenever wind leaf is hit.
		        var hit = owner.stick.shapeCastEdge(vStart, vEnd, EdgeType.All, true, owner.collider.fixture, -1, customExcludingCallback);
				endPos = hit.posAtTOI + offset;
				startAngle = new Angle(owner.transform.angle()).wrapped;
				if(owner.useFloorNormalToLand) {
					owner.collisionEdgeHelper.init(hit.fixture,hit.index);
					var endAngleRaw = new Angle(owner.collisionEdgeHelper.normal.inversePerpendicular());
					// Adding the shortest delta makes the landing rotation take the short way
					// round instead of spinning past 180 degrees.
					endAngle = startAngle + Angle.getShortestDelta(startAngle,endAngleRaw);
				} else {
					endAngle = new Angle(0);
				}
		        var distance = Vector2.Distance(startPos, endPos);
				// The fall takes distance divided by speed seconds; a 3-unit drop at speed 1 lasts
				// 3 s.
				time = timeLeft = distance / speed;
				owner.collider.users.sendEvent(owner,StuckOnPlatformEvent.State.Start);
			}

			/// <summary>
			/// Another WindLeaf in the cast path is made to start its die sequence; the callback
			/// returns false for such fixtures and true for all others.
			/// </summary>
			private bool customExcludingCallback(Fixture _fixture, int _childIndex){
				//win leaf gets defeated if it falls to another windLeaf.
				var windLeaf = (_fixture.owner as MonoBehaviour).GetComponentInParent<WindLeaf>();
				if(windLeaf) {
					windLeaf.startDieSequence();
					return false;
				}
		        return true;
		    }
				
			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);
				timeLeft -= UnityEngine.Time.deltaTime;
				// Progress runs from 0 to 1 as time is used up; with time 3, after 1 s t is about
				// 0.33. Time.deltaTime is used here rather than _dt.
				var t = 1f - Mathf.Clamp01(timeLeft / time);
				owner.transform.position2d(Vector2.Lerp(startPos, endPos, t));
				owner.transform.angle(Angle.lerp(startAngle, endAngle, t));
				if(timeLeft < 0) {
					// On landing, the collider is switched on with the animated extrusion before
					// the leaf becomes grounded.
					owner.colliderEnabled(true,true);
					owner.states.current = owner.states.grounded;
				}
			}
		}
		[Serializable]
		protected class StateWindStationaryFly: State {
			public float amplitude = 0.4f;
			public float speed = 1;
			[Range(0,1)]
			public float rotationSpeedSmoothFactor = 0.05f;
			Vector3 position;

			private Angle targetAngle, angle;

			public override void onStateEnter() {
				base.onStateEnter();
				targetAngle = Angle.zero;
				angle = Angle.fromDirection(owner.transform.right);
				// The current angle is rewritten relative to the target through the shortest
				// delta, so smoothing turns the short way.
				angle = targetAngle + Angle.getShortestDelta(targetAngle,angle);

				position = owner.transform.position;
				// The state keeps its own copy of the wind taken on entry; later changes to the
				// owner's attractor are not seen here.
				attractor = owner.attractor;
				owner.animatorParameter.flying = true;
				owner.collider.users.sendEvent(owner, StuckOnPlatformEvent.State.Stop);
			}
			public override void onStateExit() {
				base.onStateExit();
				owner.animatorParameter.flying = false;
				attractor = null;
			}
			Wind attractor = null;
			float time = 0;

			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);
				// Bobs around the entry position by sin(time) times amplitude, with speed scaling
				// how fast time advances.
				var y = Mathf.Sin( time ) * amplitude;
				time += _dt * speed;
				owner.transform.position = position + new Vector3(0,y,0);

				var signedAngleDelta = targetAngle - angle;
				// The factor is scaled by _dt times 60, so at 60 fps with 0.05 the angle closes 5
				// percent of the remaining gap each frame.
				angle += signedAngleDelta * Mathf.Clamp01(rotationSpeedSmoothFactor * _dt * 60);
				owner.transform.rotation = angle.toQuaternion();
				// The leaf falls once its copied wind is gone or its power drops below 0.5.
				if(!attractor || attractor.power < 0.5f) {
					owner.states.current = owner.states.fall;
				}
			}
		}
		[Serializable]
		protected class StateWindFly: State{
			public float smoothPositionSpeed = 1;
			public float smoothAngleSpeed = 1;
			public float moveSinAmplitude = 3;
			public float maxAmplitudeDelay = 3;
			public float moveSinFreq = 1;
			public float rotationSinAmplitude = 3;
			public float rotationSinFreq = 1;
			public bool debugInstantMove = false;
			public bool debugTarget = false;

			float distance = 0, time = 0, rotationOffset = 0;
			Wind attractor = null;
			Angle targetAngle;
			Vector2 targetPosition;
			
			public override void onStateEnter() {
				base.onStateEnter();
				distance = 0;
				time = 0;
				// Uses the wind copied here for the whole flight, and calls computeTargets once on
				// entry so the targets are valid before the first update.
				attractor = owner.attractor;
				owner.collider.users.sendEvent(owner, StuckOnPlatformEvent.State.Start);
				computeTargets();
				owner.animatorParameter.flying = true;
			}
			public override void onStateExit()
			{
				base.onStateExit();
				owner.animatorParameter.flying = false;
				attractor = null;
			}
			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);
				// Distance grows by the wind's gameplaySpeed and is clamped at the spline end. The
				// end counts as reached only once the leaf is within 0.1 of its target there.
				distance += _dt * attractor.gameplaySpeed;
				time += _dt;
				
				//test for distance overshoot
				bool overshoot = false;
				if(distance > attractor.spline.totalLength) {
					distance = attractor.spline.totalLength;
					if(targetPosition.approx(owner.transform.position2d(),0.1f))
						overshoot = true;
				}
				
				computeTargets();
				smoothMove();
				// An end direction whose dot product with up is above 0.5, that is within 60
				// degrees of straight up, makes the leaf hover; any other end direction makes it
				// fall.
				if(overshoot) {
					var  dirEnd = (Vector2)attractor.spline.getDirAtDistance(attractor.spline.totalLength);
					if(dirEnd.dot(Vector2.up) > 0.5f)
						owner.states.current = owner.states.stationaryFly;
					else
						owner.states.current = owner.states.fall;
				}				
			}

			/// <summary>
			/// Samples the spline in local space and converts the results to world space. The side
			/// axis t1 is flipped when t2 points toward negative z, so the sideways sway keeps the
			/// same handedness.
			/// </summary>
			private void computeTargets() {
				Vector3 pos;
				Vector3 dir;
				Vector3 snd;
				Vector3 trd;
				float t;
				attractor.spline.getTransformAtDistance(distance,out pos,out dir,out snd,out trd,out t);
				Vector3 targetPosition = attractor.spline.transform.TransformPoint(pos);
				Vector3 targetTangent = attractor.spline.transform.TransformDirection(dir);
				Vector3 t1 = attractor.spline.transform.TransformDirection(snd);
				Vector3 t2 = attractor.spline.transform.TransformDirection(trd);
				if(t2.z < 0) t1 *= -1;
				
				// With a positive delay, the sway amplitude is scaled by
				// Math2d.homotheticTransform of time from the range 0 to maxAmplitudeDelay onto 0
				// to 1; otherwise full amplitude is used at once.
				var sinAmp = (maxAmplitudeDelay > 0)? Math2d.homotheticTransform(0,maxAmplitudeDelay,0,1,time) * moveSinAmplitude : moveSinAmplitude;
				targetPosition += Mathf.Sin(distance*moveSinFreq) * sinAmp * t1;
				
				if(debugTarget) {
					Debug.DrawLine(targetPosition,targetPosition + targetTangent,Color.red);
					Debug.DrawLine(targetPosition,targetPosition + t1,Color.cyan);
					Debug.DrawLine(targetPosition,targetPosition + t2,Color.yellow);
				}
				this.targetPosition = targetPosition;
				targetAngle = Angle.fromDirection(targetTangent);
				// The clamp to plus or minus maxAngle happens before the wobble is added, so the
				// final angle can exceed maxAngle by up to rotationSinAmplitude degrees.
				targetAngle.clamp(-owner.maxAngle,owner.maxAngle);
				rotationOffset = Mathf.Sin(rotationSinFreq * time) * rotationSinAmplitude;
				targetAngle.deg += rotationOffset;
			}

			/// <summary>
			/// Each frame the leaf covers the fraction Time.deltaTime times speed of the remaining
			/// gap; with speed 1 at 60 fps, that is about one sixtieth of the gap.
			/// </summary>
			void smoothMove() {
				if(debugInstantMove) {
					owner.transform.position2d(targetPosition);
					owner.transform.angle(targetAngle);
					return;
				}
				
				Vector2 ncurrentPosition = owner.transform.position2d();
				Vector2 nDiff = targetPosition - ncurrentPosition;
				ncurrentPosition = ncurrentPosition + nDiff * Time.deltaTime * smoothPositionSpeed;
				
				owner.transform.position2d(ncurrentPosition);
				//lerp angle in a non linear fashion , snap angle to 
				Angle ncurrentAngle = new Angle( owner.transform.angle() );
				// The current angle is wrapped before the difference is taken, so the result is
				// measured against the same range that targetAngle comes from.
				ncurrentAngle.wrap();
				var angleDiff = targetAngle.rad - ncurrentAngle.rad;
				ncurrentAngle.rad = ncurrentAngle.rad + angleDiff * Time.deltaTime * smoothAngleSpeed;
				
				owner.transform.angle(ncurrentAngle);
				
			}
		}
		
	}
}
