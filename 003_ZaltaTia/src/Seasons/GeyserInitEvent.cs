/*
 * Event payload that pairs a geyser and its size with a crawler controller.
 */
namespace ZaltaTia.Seasons
{
    public class GeyserInitEvent : EventData
    {
        public Geyser geyser;
        public Geyser.Size size;
        public CrawlerController crawler;
    }
}
