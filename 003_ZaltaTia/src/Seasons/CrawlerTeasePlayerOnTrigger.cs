/*
 * Turns trigger entries into a crawler tease event. On each Enter it builds a
 * CrawlerTeasePlayerEvent from the configured state and visibility flag, then sends it to the
 * specific crawler when one is set, or else to the object that activated the trigger.
 */
using ZaltaTia;
using System;
using UnityEngine;
using Boomlagoon.Json;

namespace ZaltaTia.Seasons
{
    public abstract class CrawlerTeasePlayerOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
    {
        public CrawlerTeasePlayerEvent.State state;
        public bool basedOnVisibility;
        #region specific object
        /// <summary>
        /// Nullable specific crawler
        /// </summary>
        [Tooltip("if we want to send event to a specific crawler different than the trigger activator")]
        [SceneObject()]
        public CrawlerController specificCrawler = null;
        #endregion

        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            // Only Enter reaches the event code; every other trigger state is dropped with no
            // effect.
            if(_data.state!=TriggerData.State.Enter){
                return;
            }
            CrawlerTeasePlayerEvent e = new CrawlerTeasePlayerEvent
            {
                basedOnVisibility = this.basedOnVisibility,
                state = this.state
            };

            // A set specificCrawler takes precedence, so the activator itself gets nothing in that
            // case.
            if(specificCrawler) {
                specificCrawler.gameObject.sendEvent(e);
                return;
            }
            _data.activator.sendEvent(e);

        }
    }
}
