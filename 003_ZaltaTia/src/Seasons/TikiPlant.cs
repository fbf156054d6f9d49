/*
 * One-shot plant that starts opening its ribbon the first time anything enters its trigger.
 */
using Swing;
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class TikiPlant : BaseMonoBehaviour,
		IEventListener<TriggerData>
	{
		public RibbonOpenClose openClose;

		enum State
		{
			Invalid,
			Activable,
			Activated,
		}

		State state = State.Invalid;

		protected override void OnEnable()
		{
			base.OnEnable();
			// Each enable resets the state to Activable without closing the ribbon.
			this.setState(State.Activable);
		}

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			if(_data.state != TriggerData.State.Enter)
				return;

			this.setState(State.Activated);
		}

		void setState(State _newState)
		{
			// Further enters while Activated are ignored here, so opening starts only once per
			// activation.
			if(this.state == _newState)
				return;

			this.state = _newState;
			switch(this.state)
			{
			case State.Activable:
				break;

			case State.Activated:
				this.openClose.startOpening();
				break;

			default:
				// Reached only for Invalid, which nothing here sets as a target.
				throw new System.ArgumentOutOfRangeException();
			}
		}
	}
}
