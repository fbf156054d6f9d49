/*
 * On trigger entry, sends the configured disable flag and ability mask to the activator, unless
 * the quest evaluator strictly matches the current save.
 */
using UnityEngine;
using Swing;
using ZaltaTia;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
	public abstract class SeasonSpiritTutorialChangeAbilityOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		public bool disable = true;
		public SeasonSpiritTutorialChangeAbilityMask mask;

		public QuestProgressEvaluator skipAbilityChange;

		void IEventListener<TriggerData>.onEvent(TriggerData _event)
		{
			// Exit and any other trigger state are ignored.
			if(_event.state != TriggerData.State.Enter)
			{
				return;
			}

			if(skipAbilityChange.matchesCurrentSaveStrict)
			{
				return;
			}

			var e = new SeasonSpiritTutorialChangeAbilityEvent();
			e.disable = disable;
			e.mask = mask;
			_event.activator.sendEvent(e, false, false);
		}
	}
}
