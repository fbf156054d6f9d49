using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    // Quests and progression.
    [Collection("engine")]
    public class QuestTests
    {
        // A trigger sensor at _x on the floor, sending its events to _listener's object.
        static Trigger sensor(float _x, Component _listener)
        {
            var trigger = GameTest.add<Trigger>("trigger", null, ("sendMessageRoot", _listener.gameObject));
            trigger.transform.position = new Vector3(_x, 1f, 0f);
            return trigger;
        }

        // The player runs from page 0's spawn point through the triggers of the world: leaving the first unloads
        // page 1, the quest is completed once in the save however many of its triggers are crossed, and the last
        // trigger loads page 1 again as the player reaches it.
        [Fact]
        public void thePlayerRunningThroughTriggersCompletesTheQuestOnceAndUnloadsAndLoadsAPage()
        {
            GameTest.start();
            var (pages, _) = GameTest.continueGame(GameTest.worldSave());
            GameTest.floor(new Vector2(-50f, 0f), new Vector2(50f, 0f));
            var player = GameTest.player(Vector3.zero);
            var questId = new QuestId(Quest.BranchSeason, BranchId.B);
            sensor(10f, GameTest.add<StreamingPageLoader>("leave", null, ("page", pages[1])));
            sensor(14f, GameTest.add<QuestTrigger>("quest", null, ("questId", questId)));
            sensor(16f, GameTest.add<QuestTrigger>("quest again", null, ("questId", questId)));
            sensor(22f, GameTest.add<StreamingPageLoader>("enter", null, ("page", pages[1])));
            GameTest.frames(30);
            Assert.True(pages[1].allLoaded);
            int completed = 0;
            QuestManager.QuestComplete count = (_quest, _branch) => completed++;
            QuestManager.onQuestComplete += count;
            try
            {
                GameTest.pad().LeftStick.Set(1f, 0f);
                while (player.transform.position.x < 18f)
                    GameTest.frames(1);
                Assert.False(pages[1].isLoaded);
                Assert.Equal(1, completed);
                Assert.True(Manager.save.load(0).isCompleted(Quest.BranchSeason, BranchId.B));
                Assert.False(Manager.save.load(0).isCompleted(Quest.BranchSeason, BranchId.A));

                while (player.transform.position.x < 22f)
                    GameTest.frames(1);
                Assert.True(pages[1].allLoaded);
            }
            finally
            {
                QuestManager.onQuestComplete -= count;
            }
        }

        // A progress sheet asking for a branch's bear windstone dialog matches a save only once that step is done.
        [Fact]
        public void aProgressSheetChecksEveryStepOfABranch()
        {
            var sheet = ScriptableObject.CreateInstance<global::QuestProgressSheet>();
            Program.fillDefaults(sheet, 0);
            sheet.b.bearWindstoneDialog.comparison = QuestProgressSheet.BoolCondition.Comparison.Yes;
            sheet.OnAfterDeserialize();
            var save = GameSave.createNew();

            Assert.False(sheet.matches(save));
            save.setCompleted(Quest.BranchBearWindstoneDialog, BranchId.B);
            Assert.True(sheet.matches(save));
        }
    }
}
