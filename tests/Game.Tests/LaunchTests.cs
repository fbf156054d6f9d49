using InControl;
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    // Launching into the world.
    [Collection("engine")]
    public class LaunchTests
    {
        [Fact]
        public void continueSpawnsAtTheSavedCheckpointOrElseAtThePageSpawnPoint()
        {
            foreach (var (checkpointId, x) in new[] { (7, 25f), (8, 20f) })
            {
                GameTest.start();
                var save = GameSave.createNew();
                save.setCompleted(Quest.CutsceneIntro);
                (save.lastRegion, save.lastPage, save.checkpointId) = (RegionId.A1, 1, checkpointId);
                var (pages, _) = GameTest.continueGame(save);
                // Checkpoint 7 of page 1; scenes load empty here, so it is given the page its scene would give.
                var checkpoint = GameTest.add<Checkpoint>("checkpoint", pages[1].transform, ("id", 7), ("m_page", pages[1]));
                checkpoint.transform.position = new Vector3(25, 3, 0);
                var p = GameTest.player(Vector3.zero);
                GameTest.frames(30);

                Assert.True(pages[0].allLoaded && pages[1].allLoaded);
                Assert.Equal(GameScreen.InGame, Manager.main.gameScreen);
                Assert.True(InputManager.inGameInputEnabled && InputManager.inMenuInputEnabled);
                Assert.Equal(x, p.transform.position.x);
            }
        }

        [Fact]
        public void theIntrosEndGivesTheInputBack()
        {
            GameTest.start();
            var (title, _) = GameTest.menus();
            // "Start game" with no slot used: a new game in slot 0, then the intro scene's cutscene.
            title.formContainer.GetChild(0).GetComponent<ButtonField>().onClick.Invoke();
            var sequence = GameTest.add<Flux.FSequence>("intro", null, ("Length", 60));
            GameTest.add<IntroCutsceneFlux>("introCutscene", null, ("m_introFluxSequence", sequence));
            GameTest.frames(30);
            Assert.True(Manager.main.isInIntro && !InputManager.inMenuInputEnabled);

            for (int i = 0; i < 60 && Manager.main.isInIntro; i++)
                GameTest.frames(1);
            Assert.Equal(GameScreen.InGame, Manager.main.gameScreen);
            Assert.True(InputManager.inGameInputEnabled && InputManager.inMenuInputEnabled);
        }

        // After the part 1 ritual the player continues as a spirit: its init plays the spirit particles.
        [Fact]
        public void aSaveAfterThePart1RitualContinuesWithAWorkingPlayer()
        {
            GameTest.start();
            var save = GameTest.worldSave();
            save.setCompleted(Quest.Part1Ritual);
            GameTest.continueGame(save);
            GameTest.floor(new Vector2(-50f, 0f), new Vector2(50f, 0f));
            var p = GameTest.player(Vector3.zero);
            GameTest.frames(30);

            Assert.True(p.hasPower(PlayerController.Power.Spirit));
            Assert.Equal("StateSit", GameTest.state(p));
            Assert.Equal(10f, p.transform.position.x, 2);
        }

        static Transform point(string _name, float _x)
        {
            var t = new GameObject(_name).transform;
            t.position = new Vector3(_x, 1f, 0f);
            return t;
        }

        // Walking into a region transition: the player is walked on under a fade and the loading screen, set down
        // in the next region, walked out, and given its input back; the region's name shows, then hides; the
        // next region's checkpoint near the transition is saved facing the way the player walked on.
        [Fact]
        public void aRegionTransitionEndsWithThePlayerInTheNextRegionAndItsInputBack()
        {
            GameTest.start();
            GameTest.continueGame(GameTest.worldSave());
            Manager.data.streaming.debugUseFadeBetweenRegions = true;
            GameTest.floor(new Vector2(-50f, 0f), new Vector2(100f, 0f));
            var player = GameTest.player(Vector3.zero);
            var transition = GameTest.add<RegionTransition>("transition", null,
                ("left", new RegionTransition.Info { regionId = RegionId.A1, enterTo = point("enter to", 33f) }),
                ("right", new RegionTransition.Info { regionId = RegionId.A2, exitFrom = point("exit from", 60f), exitTo = point("exit to", 64f), validSubject = point("subject", 62f) }));
            var sensor = transition.gameObject.AddComponent<Trigger>();
            transition.transform.position = new Vector3(30f, 1f, 0f);
            var page = GameTest.add<StreamingPage>("A2 page");
            page.region = GameTest.add<StreamingRegion>("A2", null, ("id", RegionId.A2));
            GameTest.add<Checkpoint>("checkpoint", page.transform, ("id", 3), ("m_page", page)).transform.position = new Vector3(62f, 1f, 0f);
            GameTest.frames(30);
            var pad = GameTest.pad();
            pad.LeftStick.Set(1f, 0f);
            for (int i = 0; i < 900 && (player.ai.isInControl || player.transform.position.x < 60f); i++)
                GameTest.frames(1);

            Assert.True(player.transform.position.x > 64f);
            Assert.False(player.ai.isInControl || Manager.ui.loadingScreen.isVisible);
            Assert.Equal(RegionId.A2.localizedName(), Manager.ui.regionName.text.text);
            float x = player.transform.position.x;
            pad.LeftStick.Set(-1f, 0f);
            GameTest.frames(90);
            Assert.True(player.transform.position.x < x - 1f);
            var saved = Manager.save.load(0);
            Assert.True(saved.checkpointId == 3 && saved.checkpointFacingRight);
            pad.LeftStick.Set(0f, 0f);
            GameTest.frames(300);
            Assert.False(Manager.ui.regionName.canvas.gameObject.activeSelf);
        }
    }
}
