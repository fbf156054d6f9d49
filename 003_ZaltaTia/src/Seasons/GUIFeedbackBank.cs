/*
 * Abstract feedback bank with four FeedbackController fields: move, confirm, back and ambiance.
 */
using UnityEngine;

using Swing;

namespace ZaltaTia.Seasons {
	public abstract class GUIFeedbackBank : BaseFeedbackBank
    {

        public FeedbackController move;
        public FeedbackController confirm;
        public FeedbackController back;
        public FeedbackController ambiance;

	}
}
