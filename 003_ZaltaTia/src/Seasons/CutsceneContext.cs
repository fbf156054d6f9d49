using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Empty base for data handed to a cutscene; subclasses add the fields.
    /// </summary>
    public abstract class CutsceneContext
    {
    }

    public class NightmareReturnCutsceneContext : CutsceneContext
    {
        public BranchId branchId { get; set; }
        public int nightmareDoneCount { get; set; }
    }
}
