/*
 * Base for items attached along a liana. It provides a state machine whose entry hook subclasses
 * implement, plus a saved initial state. It also offers calls that start propagation from the
 * item's attach distance, finding the liana and attach point lazily.
 */
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
	public abstract class LianaItem : BaseMonoBehaviour
	{
		protected State state { get; private set; }
		public enum State
		{
			Invalid,
			Corrupted,
			Uncorrupted,
			ReadyToRepulseCorruption
		}
		/// <summary>
		/// Requests for the current state are ignored, so onStateEnter runs only on real changes
		/// and already sees the new state.
		/// </summary>
		public void goToState(State _state, bool _instant = false)
		{
			if(state == _state) return;
			var prev = state;
			state = _state;
			onStateEnter(_state, prev, _instant);
		}

		protected abstract State getArchiveInitState();
		public State archiveInitState
		{
			get { return getArchiveInitState(); }
			set { setArchiveInitState(value); }
		}
		protected abstract void setArchiveInitState(State _state);

		public Liana liana;
		public RibbonAttachPoint attachPoint;

		protected void repulseCorruption()
		{
			if(!liana)
			{
				liana = getComponentInAncestors<Liana>();
			}
			if(!attachPoint)
			{
				attachPoint = GetComponent<RibbonAttachPoint>();
			}
			liana.repulseCorruption(attachPoint.attachDistance);
		}

		protected void repulseCorruptionInstantInit()
		{
			if(!liana)
			{
				liana = getComponentInAncestors<Liana>();
			}
			liana.repulseCorruptionInstantInit(true);
		}

		protected abstract void onStateEnter(State _state, State _statePrev, bool _instant);
	}
}
