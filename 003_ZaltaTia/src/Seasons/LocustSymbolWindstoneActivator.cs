/*
 * Links a locust symbol type to a windstone and a set of visual links, and keeps every enabled
 * instance in a static registry that get searches by symbol. State stays Invalid until checkInit
 * is called, which restores it from the skip evaluator or the archive. After that, Update moves
 * from Inactive to Active once the windstone reports it is repaired. Every state change toggles
 * the links and rewrites the archive.
 */
using UnityEngine;
using System.Collections.Generic;
using Swing.Geometry;

namespace ZaltaTia.Seasons {
	public abstract class LocustSymbolWindstoneActivator : BaseMonoBehaviour, IArchiveClient {
		//////////////////////////
		// INTERNAL
		/////////////////////////
		private enum State {
			Invalid,
			Inactive,
			Active,
		}
		/// <summary>
		/// Filled and emptied by OnEnable and OnDisable, so only enabled activators can be found.
		/// </summary>
		private static readonly List<LocustSymbolWindstoneActivator> activators = new List<LocustSymbolWindstoneActivator> ();

		
		//////////////////////////
		// INSPEKTOR
		/////////////////////////

		public QuestProgressEvaluator skipToActive;
		
		public LocustSymbolType symbol;
		public WindStoneCicada windstone;
		public MonoBehaviour m_cutsceneactivation;
		public LocustLink[] links;
		
		//////////////////////////
		// LOGIC
		/////////////////////////

		private class Archive : PersistentArchive<bool> {}
		/// <summary>
		/// Stores whether the activator was Active; initState reads it back.
		/// </summary>
		private readonly Archive archive = new Archive ();
		BaseArchive IArchiveClient.archive {get{return archive;}}
		private void writeArchive() {
			archive.persistent = state == State.Active;
		}
		
		private static void register(LocustSymbolWindstoneActivator _activator) {
			// addOnce keeps repeated enables from adding duplicate entries.
			activators.addOnce(_activator);
		}
		private static void unregister(LocustSymbolWindstoneActivator _activator) {
			activators.Remove(_activator);
		}
		/// <summary>
		/// Returns the first registered activator with the matching symbol, or null if none is
		/// enabled.
		/// </summary>
		public static LocustSymbolWindstoneActivator get(LocustSymbolType _symbolType) {
			foreach(var render in activators) {
				if (render.symbol == _symbolType) {
					return render;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Explicit cast: a behaviour that does not implement ICutscene throws here, while an
		/// unassigned field yields null.
		/// </summary>
		public ICutscene cutsceneactivation{ get{return (ICutscene)m_cutsceneactivation;} }

		State state = State.Invalid;
		/// <summary>
		/// Same-state calls return early, so the links and the archive are touched only on real
		/// transitions. _instant is passed to each link's setVisible.
		/// </summary>
		private void goToState(State _state, bool _instant = false) {
			if (state == _state) {
				return;
			}
			state = _state;
			switch (state) {
				
				case State.Active:
					foreach(var link in links) {
						link.setVisible (true, _instant);
					}
					break;
					
				case State.Inactive:
					foreach(var link in links) {
						link.setVisible (false, _instant);
					}
					break;

			}
			writeArchive ();
		}
		
		//////////////////////////
		// UNITY MESSAGES
		/////////////////////////
		
		protected override void OnEnable() {
			base.OnEnable();
			register(this);
		}
		
		protected override void OnDisable() {
			base.OnDisable ();
			unregister(this);
		}
		
		protected override void Start() {
			base.Start();
		}
		
		protected override void Update () {
			base.Update ();
			// Does nothing while the state is still Invalid, that is, before checkInit has run.
			if (state == State.Inactive && windstone.repaired) {
				goToState (State.Active);
			}
		}
		/// <summary>
		/// skipToActive takes priority over the archive; with neither available the activator
		/// starts Inactive.
		/// </summary>
		private void initState() {
			var _state = State.Inactive;
			if (skipToActive.matchesCurrentSaveStrict) {
				_state = State.Active;
			} else if (archive.hasPersistent) {
				_state = archive.persistent ? State.Active : State.Inactive;
			}
			goToState (_state, true);
		}
		/// <summary>
		/// Only the first call has any effect; later calls find a state other than Invalid and
		/// return.
		/// </summary>
		public void checkInit() {
			if (state != State.Invalid) return;
			initState ();
		}
		public bool isActive { get { return state == State.Active; } }


		//////////////////////////
		// CINEMATIC COMPONENT
		/////////////////////////
		public void CS_setActive() {
			// Ignored outside play mode, so previewing in the editor leaves the state and archive
			// untouched.
			if (!Application.isPlaying) {return;}
			goToState (State.Active);
		}
		public void CS_informWindstone() {
			windstone.onActivation (this);
		}
		
	}
}
