/*
 * Abstract feedback bank with grow and ungrow FeedbackController fields.
 */
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class TallGrassBladeFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController grow;
        public FeedbackController ungrow;
    }
}
