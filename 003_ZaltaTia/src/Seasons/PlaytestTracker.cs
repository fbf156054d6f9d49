using System.Diagnostics;
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// With SUPPORT_PLAYTEST undefined, the compiler drops every call to these methods, argument
    /// evaluation included.
    /// </summary>
    public static class PlaytestTracker
    {
        [Conditional("SUPPORT_PLAYTEST")]
        public static void onSessionStart()
        {
        }

        [Conditional("SUPPORT_PLAYTEST")]
        public static void onSessionEnd()
        {
        }

        [Conditional("SUPPORT_PLAYTEST")]
        public static void onJump()
        {
        }

        [Conditional("SUPPORT_PLAYTEST")]
        public static void onYap()
        {
        }

        [Conditional("SUPPORT_PLAYTEST")]
        public static void onEnterRegion(RegionId _region)
        {
        }

        [Conditional("SUPPORT_PLAYTEST")]
        public static void onLeaveRegion()
        {
        }
    }
}
