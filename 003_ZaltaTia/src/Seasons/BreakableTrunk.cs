/*
 * Three events drive the trunk. A crawler entering the trigger is asked to jump to jumpTarget, and
 * onCrawlerJump records which crawler jumped. Only that crawler's break query and break event turn
 * the trunk from intact to broken, once.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// A trunk a crawler with the Explode power jumps onto. A crawler entering the trigger is sent
    /// to jumpTarget; the trunk breaks once a crawler jumped on it and then breaks it.
    /// </summary>
    public abstract class BreakableTrunk : BaseMonoBehaviour, IEventListener<TriggerData>, IEventListener<BreakQuery>, IEventListener<BreakEvent>
    {
        public Transform jumpTarget;
        public GameObject intactRoot;
        public GameObject brokenRoot;
        public FeedbackPlayer feedbackPlayer;
        public FeedbackController breakFeedback;

        private CrawlerController jumpingCrawler;
        private bool broken;

        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            // Only an entering crawler is invited, and not while one is already jumping or the
            // trunk is broken.
            if (broken || jumpingCrawler || _data.state != TriggerData.State.Enter || !_data.activator)
                return;
            if (!_data.activator.GetComponent<CrawlerController>())
                return;

            _data.activator.sendEvent(new JumpOnTrunkEvent { sender = this, target = jumpTarget, targetTrunk = this });
        }

        public void onCrawlerJump(CrawlerController _crawler)
        {
            jumpingCrawler = _crawler;
        }

        void IEventListener<BreakQuery>.onEvent(BreakQuery _query)
        {
            if (broken)
                return;
            _query.acceptQuery = BreakQuery.QueryMode.Accept;
            // Any sender's query is accepted, but willBreak is true only for the crawler that
            // jumped, so other hits leave the trunk standing.
            _query.willBreak = jumpingCrawler && _query.sender == jumpingCrawler;
        }

        void IEventListener<BreakEvent>.onEvent(BreakEvent _event)
        {
            if (broken || !jumpingCrawler || _event.sender != jumpingCrawler)
                return;

            // Setting broken makes every later trigger, query and event return early.
            broken = true;
            jumpingCrawler = null;
            if (intactRoot)
                intactRoot.SetActive(false);
            if (brokenRoot)
                brokenRoot.SetActive(true);
            if (feedbackPlayer && breakFeedback)
                feedbackPlayer.play(breakFeedback);
        }
    }
}
