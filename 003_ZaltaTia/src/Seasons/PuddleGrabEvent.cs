namespace ZaltaTia.Seasons {
    /// <summary>
    /// Send by puddle on grab to get the antilag riseN shine from craler to player
    /// </summary>
    public class PuddleGrabEvent : EventData {
        public WaterPuddle puddle;
    }
    /// <summary>
    /// The receiver sets acceptRequest. The grab goes ahead only when it is true.
    /// </summary>
    public class PuddleGrabRequest : EventData {
        public bool acceptRequest;
    }
}
