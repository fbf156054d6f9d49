/*
 * Abstract feedback bank with spitSnow and spitWater FeedbackController fields.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class SnowtreeFeedbackBank : BaseFeedbackBank
    {

        public FeedbackController spitSnow;
        public FeedbackController spitWater;
    }
}
