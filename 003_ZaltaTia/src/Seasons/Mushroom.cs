/*
 * Tracks whether a mushroom has grown out of a compost, persisting the state and showing or hiding
 * its child objects. Initial state comes from the skip evaluator, then the archive, then
 * startState. A compost seeds it through ICompostSeedable. A non-instant move to Born plays a
 * feedback and reveals the children after a short delay.
 */
using UnityEngine;
using System.Collections;
using Swing.Geometry;


namespace ZaltaTia.Seasons {
	public abstract class Mushroom : BaseMonoBehaviour, ICompostSeedable, IArchiveClient {
		//////////////////////////
		// INTERNAL
		/////////////////////////
		public enum State {
			Invalid,
			NotBorn,
			Born,
		}

		//////////////////////////
		// ARCHIVE
		/////////////////////////
		private class Archive : PersistentArchive<State> {}
		readonly Archive archive = new Archive();
		BaseArchive IArchiveClient.archive {get{return archive;}}
		private void writeArchive(State _state) {
			archive.persistent = _state;
		}
		
		//////////////////////////
		// INSPEKTOR
		/////////////////////////
		public QuestProgressEvaluator skipToBorn;
		
		//////////////////////////
		// LOGIC
		/////////////////////////
		public State startState = State.Born;
		
		
		private Compost compost;
		
		State state = State.Invalid;
		Transform[] children;
		
		protected override void Awake() {
			base.Awake ();
			// A mushroom under a ribbon attach point disables itself and defers initialization
			// until isSeeded is first read.
			var isRibbonOwned = GetComponentInParent <RibbonAttachPoint>();
			if (isRibbonOwned) {
				enabled = false;
				return;
			}
			tryInitState ();
		}
		
		private void tryInitState() {
			// Guards against initializing twice; the children are cached on the first call.
			if (state != State.Invalid) return;
			children = transform.getChildren ();
			initState ();
		}
		
		private void initState() {
			// The skip path also forces every ribbon open-close under the mushroom open and
			// triggered, including inactive ones.
			if (skipToBorn.matchesCurrentSaveStrict) {
				goToState (State.Born, true);
				forceBranchOpen ();
			} else if (archive.hasPersistent) {
				goToState(archive.persistent, true);
			} else {
				// A startState of Invalid is treated as Born.
				goToState (startState == State.Invalid ? State.Born : startState, true);
			}
		}
		
		private void forceBranchOpen() {
			var ropens = base.getComponentsInChildren <RibbonOpenClose>(true);
			foreach(var ropen in ropens) {
				ropen.forceOpen ();
				ropen.forceTriggered ();
			}
		}

		/// <summary>
		/// The archive is written on every real change, before any visual work runs.
		/// </summary>
		void goToState(State _state, bool _instant = false){
			if (state == _state) return;
			var prevState = state;
			state = _state;
			writeArchive (state);
			switch (_state) {
				case State.Born:
					// An instant Born, or any Born coming from Invalid, changes only the state and
					// leaves the children's active flags as they are.
					if (!_instant && prevState != State.Invalid) {
						StartCoroutine(doBornSequence());
					}
					break;
				case State.NotBorn:
					setChildrenActive (false);
					break;
			}
		}
			
		IEnumerator doBornSequence() {
			// compost is assigned in seed before this coroutine starts, so it refers to the
			// compost that seeded the mushroom.
			if(compost.feedbackPlayer){
				compost.feedbackPlayer.play(Feedback.bank.mushroom.appearInCompost);
			}
			// The children appear 0.65 seconds after the feedback starts.
			yield return Wait.forSeconds (0.65f);
			setChildrenActive (true);
		}
		
		
		void setChildrenActive(bool _active) {
			foreach(var child in children) {
				child.gameObject.SetActive (_active);
			}
		}
		
		bool ICompostSeedable.isSeeded { 
			get { 
				// Initializes lazily so a ribbon-owned, disabled mushroom still reports a real
				// state; anything other than NotBorn counts as seeded.
				tryInitState (); 
				return state != State.NotBorn;
			} 
		} 
		void ICompostSeedable.seed (Compost _compost) {
			// Only a NotBorn mushroom can be seeded; any other state ignores the call.
			if (state != State.NotBorn) return;
			compost = _compost;
			goToState (State.Born);
		}
	}
}
