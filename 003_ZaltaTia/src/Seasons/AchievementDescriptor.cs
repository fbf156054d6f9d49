using System;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// One achievement: the game's id and the name the platform knows it by.
    /// </summary>
    [Serializable]
    public class AchievementDescriptor
    {
        public AchievementId id;
        public string id_Steam;
    }
}
