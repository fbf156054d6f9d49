/*
 * Exercises the title menu, the save slots and the user options through the engine, one test at a
 * time. Each test starts with GameTest.start, then drives the menus the way a player would. The
 * buttons and click helpers here are also used by OptionsTests. Menu state is read back from the
 * ButtonField components that the current page builds under formContainer. Save state is read from
 * Manager.save, always after a refresh.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    // The title menu.
    [Collection("engine")]
    public class TitleMenuTests
    {
        /// <summary>
        /// Returns the page's buttons in hierarchy order. The tests rely on that order: index 0 and
        /// 1 are the first two slots, and Last is the back button.
        /// </summary>
        internal static ButtonField[] buttons(TitleMenu _menu) { return _menu.formContainer.GetComponentsInChildren<ButtonField>(); }

        // A click on the entry (by its text or its text id) as the UI does it, then the frame that rebuilds the page.
        internal static void click(TitleMenu _menu, string _entry)
        {
            // Compares both the raw label and its translation, so entries shown as plain text
            // (like "teleport to" or a region label) and entries known by text id both work. If
            // nothing matches, First throws and the test fails there.
            buttons(_menu).First(b => b.label.text == _entry || b.label.text == MenuFormTitle.getEntry(_entry)).onClick.Invoke();
            // Later lookups would otherwise still see the old page's buttons.
            GameTest.frames(1);
        }

        [Fact]
        public void newGameWithNoSlotUsedWritesSlotOneAndStartsTheIntro()
        {
            GameTest.start();
            var (title, _) = GameTest.menus();
            // The title page shows exactly these five entries, in this order, compared by their
            // translated text.
            Assert.Equal(new[] { "startGame", "settings", "credits", "extra", "exit" }.Select(MenuFormTitle.getEntry), buttons(title).Select(b => b.label.text));

            // With no slot used, startGame skips the slot page and starts a new game directly.
            click(title, "startGame");
            GameTest.frames(10);
            Manager.save.refresh();
            // One slot is now in use, and the newest is index 0.
            Assert.Equal((1, 0), (Manager.save.usedSlotCount, Manager.save.lastUsedSlot));
            Assert.Equal(GameScreen.InIntro, Manager.main.gameScreen);
            Assert.True(Manager.streaming.sceneIntro.isLoaded);
        }

        [Fact]
        public void deleteIsIgnoredOnAnEmptySlotAndAskedOnAUsedOne()
        {
            GameTest.start();
            // Loading slot 1 and refreshing marks it as used, as StartTests shows. That makes
            // startGame open the slot page instead of starting a game.
            Manager.save.load(1);
            Manager.save.refresh();
            var (title, _) = GameTest.menus();
            click(title, "startGame");
            // On the test pad, Action3 is the delete input.
            var delete = GameTest.pad().GetControl(InputControlType.Action3);
            foreach (int slot in new[] { 0, 1 })
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(buttons(title)[slot].gameObject);
                // The press is held for two frames and released for one, so the menu sees a full
                // press and release.
                delete.RawValue = 1f;
                GameTest.frames(2);
                delete.RawValue = 0f;
                GameTest.frames(1);
                // On the empty slot 0 the page keeps its four buttons, so the delete is ignored.
                // On the used slot 1 the page changes to a two-button confirmation, whose "yes" is
                // clicked below.
                Assert.Equal(slot == 0 ? 4 : 2, buttons(title).Length);
            }
            click(title, "yes");
            Assert.False(Manager.save.slots[1].exists);
            // After the delete is confirmed, slot 1 is gone and the slot page is back to four
            // buttons.
            Assert.Equal(4, buttons(title).Length);
        }

        [Fact]
        public void theDebugTeleportOfThePauseMenuFadesBackInOnceThere()
        {
            GameTest.start();
            var save = GameSave.createNew();
            // With the intro marked done and region A1, page 0 as the last place, continueGame
            // puts the player in the world instead of the intro.
            save.setCompleted(Quest.CutsceneIntro);
            (save.lastRegion, save.lastPage) = (RegionId.A1, 0);
            var (_, ingame) = GameTest.continueGame(save);
            GameTest.player(new Vector3(10, 0, 0));
            GameTest.frames(30);
            // With supportCheat on, holding these four buttons for two frames brings up the
            // in-game menu whose teleport entry is clicked next.
            PlayerController.supportCheat = true;
            var pad = GameTest.pad();
            foreach (var button in new[] { InputControlType.Action4, InputControlType.Action2, InputControlType.DPadRight, InputControlType.Command })
                pad.GetControl(button).RawValue = 1f;
            GameTest.frames(2);
            click(ingame, "teleport to");
            click(ingame, WorldExt.label(RegionId.A1));
            // The flag is static, so it is reset here. Detaching the pad releases the held buttons
            // before the long wait.
            PlayerController.supportCheat = false;
            InputManager.DetachDevice(pad);
            GameTest.frames(150);
            // 150 frames after the teleport, the fade must no longer be opaque.
            Assert.False(Manager.ui.fade.fadeOpaque);
        }
    }

    // The save slots.
    [Collection("engine")]
    public class GameSaveTests
    {
        [Fact]
        public void slotsAreWrittenReadBackAndTheNewestIsContinuedWhateverTheCulture()
        {
            GameTest.start();
            var culture = CultureInfo.CurrentCulture;
            // The month and day are written with the invariant culture while the current culture
            // is French. Parsing them with the current culture would swap day and month.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                // Slots 1 and 2 saved on January 2nd and February 1st, then a full save in slot 3 before any world loads.
                for (int i = 0; i < 2; i++)
                {
                    var old = GameSave.createNew();
                    (old.lastRegion, old.checkpointId) = (RegionId.B2, 4);
                    // With i = 0 this gives month 1, day 2, written as "01/02/2020…". With i = 1
                    // it gives month 2, day 1, written as "02/01/2020…". Read as day/month, the
                    // two would swap which slot is newer.
                    old.date = new DateTime(2020, i + 1, 2 - i).ToString(CultureInfo.InvariantCulture);
                    Manager.save.slots[i].writeContent(old.saveToJson(false));
                }
                GameSave.current = Manager.save.load(2);
                GameSave.current.setCompleted(Quest.BranchGuardian, BranchId.B);
                // Saving with no arguments writes slot index 2. The next assert expects it to be
                // the newest slot.
                GameSave.current.saveToStorage();
                Manager.save.refresh();

                Assert.Equal((3, 2), (Manager.save.usedSlotCount, Manager.save.lastUsedSlot));
                // The completion value is compared exactly, as a float, against 1/26.
                Assert.Equal(1 / 26f, Manager.save.slots[2].completion);
                Assert.Equal(RegionId.B2, Manager.save.slots[1].lastRegion);
                // The checkpoint written through writeContent survives a full load.
                Assert.Equal(4, Manager.save.load(1).checkpointId);

                Manager.save.delete(2);
                Manager.save.refresh();
                // Once slot 2 is deleted, index 1 must be the newest. That holds only if its date
                // (month 2, day 1) is read the way it was written.
                Assert.Equal((2, 1), (Manager.save.usedSlotCount, Manager.save.lastUsedSlot));
            }
            finally
            {
                // The culture is restored in finally, so the French culture cannot leak into later
                // tests in the collection.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void aCheckpointSaveLeavesTheLoadedPagesOutOfTheSlot()
        {
            GameTest.start();
            // Builds a minimal world. The loaded SubScene and the SceneData share the scene guid
            // "world". One page points at that SubScene, one region holds the page, and the world
            // holds the region and no branches.
            var ld = GameTest.add<SubScene>("ld", null, ("_sceneAssetGuid", "world"));
            ld.ensureLoaded();
            var none = new SceneData.ArchiveClientRef[0];
            GameTest.add<SceneData>("content", null, ("_sceneAssetGuid", "world"), ("clients", none), ("flowers", none));
            var page = GameTest.add<StreamingPage>("page", null, ("ldScene", ld));
            var region = GameTest.add<StreamingRegion>("region", null, ("allPages", new StreamingPage[] { page }));
            GameTest.add<StreamingWorld>("world", null, ("allRegions", new StreamingRegion[] { region }), ("branches", new StreamingBranch[0]));

            GameSave.current = Manager.save.load(0);
            // The checkpoint save, called with these arguments, must write an empty world archive.
            // The plain save below writes one entry.
            GameSave.current.saveToStorage(-1, true);
            Assert.Empty(Manager.save.load(0).worldArchive.toJson());
            GameSave.current.saveToStorage();
            Assert.Single(Manager.save.load(0).worldArchive.toJson());
        }

        [Fact]
        public void aBrokenSlotIsReinitialised()
        {
            GameTest.start();
            // Writing invalid JSON into slot 0 must not make load throw. It returns a save with
            // nothing completed, and the slot's completion is 0.
            Manager.save.slots[0].writeContent("{ broken");

            Assert.False(Manager.save.load(0).isCompleted(Quest.CutsceneIntro));
            Manager.save.refresh();
            Assert.Equal(0f, Manager.save.slots[0].completion);
        }
    }

    // The user options.
    [Collection("engine")]
    public class OptionsTests
    {
        /// <summary>
        /// Goes through the settings pages, leaving each one and reopening it so the shown value is
        /// rebuilt from the stored one, not kept from the slider.
        /// </summary>
        [Fact]
        public void optionsSetOnTheAudioAndVideoPagesAreAppliedSavedAndReadBack()
        {
            GameTest.start();
            var (title, _) = GameTest.menus();
            foreach (var entry in new[] { "settings", "audio" })
                TitleMenuTests.click(title, entry);
            title.formContainer.GetComponentInChildren<FloatSliderField>().value = 0.3f;
            foreach (var entry in new[] { "back", "audio" })
                TitleMenuTests.click(title, entry);
            Assert.Equal(0.3f, title.formContainer.GetComponentInChildren<FloatSliderField>().value);

            foreach (var entry in new[] { "back", "video" })
                TitleMenuTests.click(title, entry);
            // Picking index 0 of the video page's enum field and applying it gives a screen width
            // of 1280, as the assert below shows.
            title.formContainer.GetComponentInChildren<EnumField>().value = 0;
            title.formContainer.GetComponentsInChildren<ToggleField>().First(t => t.label.text == "Vsync").value = false;
            foreach (var entry in new[] { "apply", "back" })
                TitleMenuTests.click(title, entry);
            // Clearing Vsync sets QualitySettings.vSyncCount to 0.
            Assert.Equal((0.3f, 1280, 0), (AudioListener.volume, Screen.width, QualitySettings.vSyncCount));

            // Without an options file the defaults hold; the file written above reads back.
            string json = File.ReadAllText(GameSaveUtility.productFolder + "/UserOptions.json");
            // Starting again reads no options file, so the defaults come back: volume 1 and vsync
            // on, with a count of 1.
            GameTest.start();
            Assert.Equal((1f, true, 1), (AudioListener.volume, UserOptions.vsync, QualitySettings.vSyncCount));
            // Puts back the file saved above, so UserOptions.load can be checked to read it.
            File.WriteAllText(GameSaveUtility.productFolder + "/UserOptions.json", json);
            UserOptions.load();
            Assert.Equal((0.3f, 1280, false), (UserOptions.generalVolume, UserOptions.resolutionWidth, UserOptions.vsync));
            // Resets the resolution the test changed, so later tests start at 1920x1080
            // fullscreen.
            Screen.SetResolution(1920, 1080, true);
        }

        [Fact]
        public void theControlsPageWithAPadAttachedShowsThePadsControlsAndABackButton()
        {
            GameTest.start();
            // The pad is attached before the menus are built, so the controls page shows the pad's
            // controls.
            GameTest.pad();
            var (title, _) = GameTest.menus();
            foreach (var entry in new[] { "settings", "controls" })
                TitleMenuTests.click(title, entry);

            var controls = title.formContainer.GetComponentInChildren<ControlsDisplayField>();
            Assert.Equal(MenuFormTitle.getEntry("move"), ((UnityEngine.UI.Text)Program.get(controls, "m_move")).text);
            // The back button comes last on the controls page.
            Assert.Equal(MenuFormTitle.getEntry("back"), TitleMenuTests.buttons(title).Last().label.text);
        }
    }
}
