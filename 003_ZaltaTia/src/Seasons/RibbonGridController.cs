/*
 * Drives a RibbonGridGenerator row by row from trigger events. Each trigger locks the next of the
 * four rows to the current season, and the trigger after all four are locked resets the grid.
 * Update eases the generator's unroll cursor toward the fraction of locked rows, regenerating the
 * spline whenever the cursor moved and showing the twist once it is almost fully unrolled. It
 * sends Enter when eventUnrollCount rows are locked and Exit on reset.
 */
using System;
using Swing;
using ZaltaTia;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class RibbonGridController : BaseMonoBehaviour, IEventListener<TriggerData>
    {
        const int height = 4;
        public RibbonGridGenerator gridGenerator;
        public TravelTwistGenerator twistGenerator;
        public EventSender eventSender;
        int unrollCount;
        [Range(0, height)]
        public int startUnroll;

        [Range(0, height)]
        public int eventUnrollCount = 2;
        /// <summary>
        /// Starts at -1 so the first Update always regenerates.
        /// </summary>
        float lastCursor = -1;
        float unrollCursor
        {
            get { return gridGenerator.unrollCursor; }
            set { gridGenerator.unrollCursor = value; }
        }
        protected override void Start()
        {
            base.Start();
            resetState(startUnroll);
        }

        void resetState(int _unrollCount = 0)
        {
            unrollCount = _unrollCount;
            // The cursor is set directly, with no easing, and the rows from unrollCount on take
            // the current season.
            unrollCursor = (float)unrollCount / height;
            for (int i = unrollCount; i < height; ++i)
                gridGenerator.rowStates[i] = (int)Manager.seasons.season;
            twistGenerator.hide(false);
        }
        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            if (unrollCount < height)
            {
                gridGenerator.rowStates[unrollCount] = (int)Manager.seasons.season;
                ++unrollCount;

                // Enter is sent only on the trigger that reaches exactly eventUnrollCount, so at
                // most once per cycle.
                if (unrollCount == eventUnrollCount)
                    eventSender.sendTriggerEvent(TriggerData.State.Enter, this, gameObject, _data.activator);
            }
            else
            {
                resetState(0);
                eventSender.sendTriggerEvent(TriggerData.State.Exit, this, gameObject, _data.activator);
            }
        }
        protected override void Update()
        {
            base.Update();

            float unrollTarget = (float)unrollCount / height;
            // The cursor moves 10 percent of the remaining gap each frame: with two rows locked
            // the target is 0.5, and a cursor of 0.25 becomes 0.275.
            unrollCursor += (unrollTarget - unrollCursor) * 0.1f;

            if (lastCursor != unrollCursor)
            {
                lastCursor = unrollCursor;
                gridGenerator.generate();
                if (lastCursor > 0.99f)
                {
                    twistGenerator.generate();
                    twistGenerator.show(false);
                }
            }
            else
            {
                // Unlocked rows follow a season change only while the cursor is not moving.
                if (unrollCount != height)
                {
                    for (int i = unrollCount; i < height; ++i)
                        gridGenerator.rowStates[i] = (int)Manager.seasons.season;
                }
            }
        }
    }
}
