using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    // Job 8: quests and progression.
    [Collection("engine")]
    public class QuestTests
    {
        [Fact]
        public void aQuestTriggerCompletesItsQuestOnceInTheSave()
        {
            GameTest.start();
            GameSave.current = Manager.save.load(0);
            int completed = 0;
            QuestManager.QuestComplete count = (_quest, _branch) => completed++;
            QuestManager.onQuestComplete += count;
            try
            {
                var trigger = GameTest.add<QuestTrigger>("trigger", null, ("questId", new QuestId(Quest.BranchSeason, BranchId.B)));
                trigger.gameObject.sendEvent(new TriggerData { state = TriggerData.State.Enter });
                trigger.gameObject.sendEvent(new TriggerData { state = TriggerData.State.Enter });

                Assert.Equal(1, completed);
                Assert.True(Manager.save.load(0).isCompleted(Quest.BranchSeason, BranchId.B));
                Assert.False(Manager.save.load(0).isCompleted(Quest.BranchSeason, BranchId.A));
            }
            finally
            {
                QuestManager.onQuestComplete -= count;
            }
        }
    }
}
