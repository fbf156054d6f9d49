/*
 * Short-lived feedback prefab that sends DebugCheatEvents. On start it sends one to the activable
 * gpe of each nearby debug activator receiver. When triggered, it sends one to the activator.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Feedback Prefab associated to the debug cheat fusing sequence
    /// </summary>
    public abstract class YapDebugCheat : FeedbackPrefab, IEventListener<TriggerData>
    {
        public bool sendEventToGpeActivatorReceivers = true;

        protected override void Start()
        {
            base.Start();
            // Destruction is only scheduled, so the sends below still run this frame.
            Destroy(gameObject, 0.2f);

            if(sendEventToGpeActivatorReceivers)
            {
                var pos = transform.position2d();
                var e = new DebugCheatEvent();
                e.sender = this;
                //inform gpe activator that may be nested in the yap fusion
                foreach (var gpeActivator in Manager.gameplay.debugActivatorReceiversList)
                {
                    // Compares position2d values against 5 units; the event goes to the activable
                    // gpe's game object rather than to the activator's own.
                    if(Vector2.Distance(gpeActivator.transform.position2d(), pos)<5)
                        ((BaseMonoBehaviour)gpeActivator.activableGpe).gameObject.sendEvent(e);
                }
            }


        }

        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            var e = new DebugCheatEvent();
            e.sender = this;
            _data.activator.sendEvent(e);
        }
    }
}
