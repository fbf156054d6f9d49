/*
 * Completes a quest through a QuestTrigger with a one-entry achievement table. It captures
 * Console.Out to check that the Steam-less path logs the validation and logs no error or
 * exception.
 */
using System;
using System.IO;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    // The platform, here without Steam.
    [Collection("engine")]
    public class PlatformTests
    {
        [Fact]
        public void anAchievementReachedThroughTheQuestsIsValidatedWithoutSteam()
        {
            GameTest.start();
            // Replaces the table with a single descriptor that maps Story1 to the id "STORY_1".
            Manager.data.achievementTable.descriptors = new[] { new AchievementDescriptor { id = AchievementId.Story1, id_Steam = "STORY_1" } };
            GameSave.current = Manager.save.load(0);
            var trigger = GameTest.add<QuestTrigger>("trigger", null, ("questId", new QuestId(Quest.SpiritIntro)));
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                trigger.scriptTrigger();
            }
            finally
            {
                // Console.Out is restored in finally, so a throwing trigger cannot leave the
                // capture in place.
                Console.SetOut(console);
            }

            Assert.Contains("validateAchievement 'STORY_1'", log.ToString());
            Assert.DoesNotContain("Error", log.ToString());
            Assert.DoesNotContain("Exception", log.ToString());
        }
    }
}
