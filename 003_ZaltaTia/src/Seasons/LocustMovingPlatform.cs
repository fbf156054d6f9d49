/*
 * Runs the base hooks, then plays the bank's moveTrail feedback through feedbackPlayer when
 * movement starts and stops it when movement ends.
 */
using UnityEngine;
namespace ZaltaTia.Seasons
{
	public abstract class LocustMovingPlatform : LocustMovingPart
	{
		public FeedbackPlayer feedbackPlayer;
		public LocustMovingPlatformFeedbackBank bank;
		public override void onMoveStart(bool _instant)
		{
			base .onMoveStart (_instant);
			feedbackPlayer.play (bank.moveTrail);
		}
		public override void onMoveStop(bool _instant)
		{
			base .onMoveStop (_instant);
			feedbackPlayer.stop (bank.moveTrail, false);
		}
	}
}
