/*
 * Forwards every StickingShapeEvent this component receives straight on to linkEventSender, so
 * another object gets the sticking notifications this collider receives.
 */
using UnityEngine;
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public abstract class RelayColliderEventOnEvent : BaseMonoBehaviour,
        IEventListener<StickingShapeEvent>
	{
        #region params

        [Flatten(false)]
		public LinkEventSender linkEventSender;

        #endregion

        #region receive event methods

        void IEventListener<StickingShapeEvent>.onEvent(StickingShapeEvent _data)
        {
            linkEventSender.sendEvent<StickingShapeEvent>(_data);
        }

		#endregion
	}
}
