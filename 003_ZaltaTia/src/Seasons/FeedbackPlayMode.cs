/*
 * Lists three ways a feedback can play, Default being 0.
 */
namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum FeedbackPlayMode {
		Default,
		ConditionChangesTrack,
		ConditionUnmatchedSilent,
	}
}
