/*
 * Event payload naming a wind stone entrance, a branch id and whether to skip the entrance.
 */
namespace ZaltaTia.Seasons
{
    public class WindStoneTravelEvent : EventData
    {
        public WindStoneTravel entrance;
        public bool skipEntrance;
        public BranchId branchId;
    }
}
