namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Asks a breakable whether it accepts to be broken by the sender. The receiver answers in
    /// acceptQuery, and tells in willBreak whether the hit really breaks it.
    /// </summary>
    public class BreakQuery : EventData
    {
        public enum QueryMode
        {
            Refuse,
            Accept,
            BreakYourself
        }

        public bool queryOneshotBreak;
        public QueryMode acceptQuery;
        public bool willBreak;
    }
}
