/*
 * Abstract feedback bank with five FeedbackController fields: preview, trajectory, playerInside,
 * moving and idleVortex.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class PlayerVortexFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController preview;
        public FeedbackController trajectory;
        public FeedbackController playerInside;
        public FeedbackController moving;
        public FeedbackController idleVortex;

    }
}
