/*
 * Data asset for a controller rumble: duration, delay, the isLoopong flag, and left and right
 * curves with backup curves.
 */
using UnityEngine;
namespace ZaltaTia.Seasons
{
    public abstract class FeedbackRumble : BaseScriptableObject
    {
        public bool isLoopong;
        public float rumbleDuration;
        public float rumbleDelay;
        public AnimationCurve leftRumble;
        public AnimationCurve rightRumble;
        public AnimationCurve leftRumbleBackup;
        public AnimationCurve rightRumbleBackup;

    }
}
