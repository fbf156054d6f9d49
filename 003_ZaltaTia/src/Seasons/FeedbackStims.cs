/*
 * Stim payload types produced by FeedbackStimFactory. Each one carries a fullscreen flag, and
 * those deriving from BaseYapStim, BushMoveStim included, also hold a FeedbackPlayer.
 */
namespace ZaltaTia.Seasons
{
    public abstract class BaseFeedbackStim : StimEvent
    {
        public bool fullscreen;
    }

    public abstract class BaseYapStim : BaseFeedbackStim
    {
        public FeedbackPlayer feedbackPlayer;
    }

    public class YapStim : BaseYapStim
    {
    }

    public class FullscreenYapStim : BaseYapStim
    {
    }

    public class ExplosionStim : BaseFeedbackStim
    {
    }

    public class BushMoveStim : BaseYapStim
    {
    }
}
