/*
 * Drives the in-game UI through the pad's Command control, after GameTest.start and a continued
 * save have loaded the world. Pressing once pauses, opens the in-game form and nearly stops time;
 * a second press resumes. A back-to-title path ends with the title menu taking input again, and a
 * second save notice within the cooldown is dropped.
 */
using InControl;
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    // The in-game UI.
    [Collection("engine")]
    public class InGameUiTests
    {
        [Fact]
        public void thePauseActionOpensTheInGameMenuAndPausesUnpauseResumes()
        {
            GameTest.start();
            var (_, ingame) = GameTest.continueGame(GameTest.worldSave());
            // These frames let the world load before any input is given.
            GameTest.frames(30);
            var command = GameTest.pad().GetControl(InputControlType.Command);

            // Holding the raw value at 1 for two frames counts as one press.
            command.RawValue = 1;
            GameTest.frames(2);
            Assert.True(Manager.main.isPaused && ingame.formContainer.gameObject.activeSelf);
            Assert.True(Time.timeScale < 0.01f);

            // Releasing and waiting makes the next 1 a new press rather than the same hold.
            command.RawValue = 0;
            GameTest.frames(6);
            command.RawValue = 1;
            GameTest.frames(2);
            Assert.False(Manager.main.isPaused || ingame.formContainer.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
        }

        // The loading screen shown for the way back is hidden by its animator, after which the title menu takes input.
        [Fact]
        public void backToTitleFromThePauseMenuEndsWithTheTitleMenuTakingInput()
        {
            GameTest.start();
            var (pages, ingame) = GameTest.continueGame(GameTest.worldSave());
            GameTest.frames(30);
            var command = GameTest.pad().GetControl(InputControlType.Command);
            command.RawValue = 1;
            GameTest.frames(2);
            command.RawValue = 0;
            // Choosing "backTitle" asks for confirmation, which "yes" gives.
            foreach (var entry in new[] { "backTitle", "yes" })
                TitleMenuTests.click(ingame, entry);
            // 240 frames give the loading screen time to show and then be hidden by its animator.
            GameTest.frames(240);

            Assert.Equal(GameScreen.TitleMenu, Manager.main.gameScreen);
            Assert.False(Manager.ui.loadingScreen.isVisible || pages[0].isLoaded);
            Assert.True(InputManager.inMenuInputEnabled);
        }

        [Fact]
        public void aSecondSaveNoticeWithinTheCooldownIsDropped()
        {
            GameTest.start();
            var animator = Manager.ui.saveNotification.animator;
            int notify = Animator.StringToHash("notify");

            // Loading slot 0 fires the notify trigger. It is reset below so later checks see only
            // new triggers.
            GameSave.current = Manager.save.load(0);
            Assert.True(animator.GetBool(notify));
            animator.ResetTrigger(notify);
            GameTest.frames(60);
            // Saving 60 frames after the notice falls inside the cooldown, so no trigger fires.
            GameSave.current.saveToStorage();
            Assert.False(animator.GetBool(notify));
            GameTest.frames(70);
            // At 130 frames after the first notice the cooldown has passed, so this save fires the
            // trigger again.
            GameSave.current.saveToStorage();
            Assert.True(animator.GetBool(notify));
        }
    }
}
