/*
 * Holds the game's achievement descriptors as a serialized array and finds one by id with a linear
 * scan.
 */
using System.Collections.Generic;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// The game's achievements. Looking up an id the table lacks gives null.
    /// </summary>
    public abstract class AchievementTable : BaseScriptableObject
    {
        [Flatten(false)]
        public AchievementDescriptor[] descriptors = new AchievementDescriptor[0];

        public IEnumerable<AchievementDescriptor> achievements { get { return descriptors; } }

        public AchievementDescriptor this[AchievementId _id]
        {
            get
            {
                // The first descriptor with a matching id wins, so a duplicate id later in the
                // array is never returned.
                foreach (AchievementDescriptor d in descriptors)
                {
                    if (d.id == _id)
                    {
                        return d;
                    }
                }
                return null;
            }
        }
    }
}
