using InControl;
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    // Job 18: the in-game UI.
    [Collection("engine")]
    public class InGameUiTests
    {
        [Fact]
        public void thePauseActionOpensTheInGameMenuAndPausesUnpauseResumes()
        {
            GameTest.start();
            var save = GameSave.createNew();
            save.setCompleted(Quest.CutsceneIntro);
            save.lastRegion = RegionId.A1;
            var (_, ingame) = GameTest.continueGame(save);
            GameTest.frames(30);
            var command = GameTest.pad().GetControl(InputControlType.Command);

            command.RawValue = 1;
            GameTest.frames(2);
            Assert.True(Manager.main.isPaused && ingame.formContainer.gameObject.activeSelf);
            Assert.True(Time.timeScale < 0.01f);

            command.RawValue = 0;
            GameTest.frames(6);
            command.RawValue = 1;
            GameTest.frames(2);
            Assert.False(Manager.main.isPaused || ingame.formContainer.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void aSecondSaveNoticeWithinTheCooldownIsDropped()
        {
            GameTest.start();
            var animator = Manager.ui.saveNotification.animator;
            int notify = Animator.StringToHash("notify");

            GameSave.current = Manager.save.load(0);
            Assert.True(animator.GetBool(notify));
            animator.ResetTrigger(notify);
            GameTest.frames(60);
            GameSave.current.saveToStorage();
            Assert.False(animator.GetBool(notify));
            GameTest.frames(70);
            GameSave.current.saveToStorage();
            Assert.True(animator.GetBool(notify));
        }
    }
}
