/*
 * On any trigger event, whatever its state, it sends a GeyserInitEvent to each configured geyser.
 * Each event carries that entry's size and optional target crawler.
 */
using ZaltaTia;
using System;
using UnityEngine;
using Boomlagoon.Json;

namespace ZaltaTia.Seasons
{
    public abstract class GeyserStateOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
    {
        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            // The geyser's handler forces the size and forwards the event to targetToPutInGeyser
            // when one is set.
            foreach (var d in data)
            {
                GeyserInitEvent ddd = new GeyserInitEvent();
                ddd.geyser = d.geyser;
                ddd.size = d.size;
                ddd.crawler = d.targetToPutInGeyser;
                d.geyser.gameObject.sendEvent(ddd);
            }
        }

        [Serializable]
        public class GeyserStateData{
            public Geyser geyser;
            [UnityEngine.Serialization.FormerlySerializedAsAttribute("height")]
            public Geyser.Size size;
            [UnityEngine.Serialization.FormerlySerializedAsAttribute("crawler")]
            public CrawlerController targetToPutInGeyser;
        }
        public GeyserStateData[] data;
    }
}
