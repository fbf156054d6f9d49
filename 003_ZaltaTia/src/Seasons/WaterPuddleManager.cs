/*
 * Static registry that finds puddles by link channel and region, and holds state for puddles that
 * are not loaded. It stores pending crawler transfers by channel with their inflated flag, and a
 * list of channels unlocked for grabbing. Puddles register while enabled, lookups are linear, and
 * the target puddle reads the pending entries in its Start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons {
    public class WaterPuddleManager {
        static readonly List<WaterPuddle> puddles = new List<WaterPuddle>();
        static readonly Dictionary<int, bool> pendingCrawlerTransfert = new Dictionary<int, bool>();
        static readonly List<int> canGrabChannel = new List<int>();

        public static void register(WaterPuddle _puddle) => puddles.addOnce(_puddle);
        public static void unregister(WaterPuddle _puddle) => puddles.Remove(_puddle);

        public static WaterPuddle findLinkedWaterPuddle(int _linkChannel, RegionId _regionId) {
            foreach (var puddle in puddles) {
                if (_linkChannel != puddle.linkChannel) continue;
                var page = Manager.world.findLdPage(puddle.gameObject.scene);
                // Skips puddles whose scene has no page or whose page is in another region, and
                // returns the first match.
                if (ReferenceEquals(page, null) || !page || page.region.id != _regionId) continue;
                return puddle;
            }
            return null;
        }

        public static void transertCrawler(WaterPuddle _puddleFrom, bool _inflated) {
            var regionId = _puddleFrom.dependencyRegionId;
            WaterPuddle puddle = findLinkedWaterPuddle(_puddleFrom.linkChannel, regionId);
            if (puddle) {
                puddle.transfertCrawler(false, _inflated);
                return;
            }
            //delayed transfert
            if (!pendingCrawlerTransfert.ContainsKey(_puddleFrom.linkChannel)) pendingCrawlerTransfert.Add(_puddleFrom.linkChannel, _inflated);
        }

        public static bool needTransfertCrawler(WaterPuddle _puddle, out bool _infltated) {
            // The entry is removed when read, so a pending transfer runs once.
            if (pendingCrawlerTransfert.TryGetValue(_puddle.linkChannel, out _infltated)) {
                pendingCrawlerTransfert.Remove(_puddle.linkChannel);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Channels are never removed here, so an unlock stays in effect for the rest of the
        /// session.
        /// </summary>
        public static void setCanGrabStateDeffered(int _linkChannel) => canGrabChannel.addOnce(_linkChannel);

        public static bool canGrabStateDeffered(int _linkChannel) => canGrabChannel.Contains(_linkChannel);
    }
}
