/*
 * Links pairs of trigger teleports. When an activator enters a teleport that has a linked partner,
 * the partner is told to ignore that activator's next Enter, and the activator receives an event
 * naming this teleport as the source and the partner as the destination. The skip keeps the
 * arrival at the partner from sending the activator straight back.
 */
using ZaltaTia;
using System;
using UnityEngine;
using Boomlagoon.Json;
using System.Linq;

namespace ZaltaTia.Seasons
{
    public class CrawlerTeleportEvent:EventData{
        public CrawlerTeleport from;
        public CrawlerTeleport to;
    }
    public abstract class CrawlerTeleport : BaseMonoBehaviour, IEventListener<TriggerData>
    {
        #region linked 
        /// <summary>
        /// Nullable linked teleport
        /// </summary>
        [SceneObject()]
        public CrawlerTeleport linkedTeleport = null;
        #endregion

        /// <summary>
        /// Written only by the linked partner; holds the one activator whose next Enter here is
        /// swallowed.
        /// </summary>
        GameObject activatorSkipEnterEvent { get; set; }
        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {

            if(_data.state!=TriggerData.State.Enter)
            {
                return;
            }

            if(!linkedTeleport)
            {
                return;
            }

            // Matches when this activator's last Enter was at the partner; clearing the field
            // means only one Enter is ignored, so a later, separate entry teleports again.
            if(activatorSkipEnterEvent == _data.activator)
            {
                activatorSkipEnterEvent = null;
                return;
            }

            // The skip is set before the event is sent, so it is already in place if handling the
            // event causes an Enter at the partner.
            linkedTeleport.activatorSkipEnterEvent = _data.activator;

            CrawlerTeleportEvent data = new CrawlerTeleportEvent();
            data.sender = this;
            data.from = this;
            data.to = linkedTeleport;

            _data.activator.sendEvent(data);

        }
    }
}
