/*
 * Boots the game the way the host does, with the persistent data path set to a fresh temp folder
 * so no earlier saves are seen. After 120 frames of the player loop, it checks the title screen,
 * the loaded scenes, the managers and the slot counts. The folder and the variable are cleaned up
 * in finally.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    // The start as the host does it: the managers scene, then frames of the player loop.
    [Collection("engine")]
    public class StartTests
    {
        [Fact]
        public void bootInitsTheManagersLoadsTheBootSceneAndReadsTheSaveSlots()
        {
            // A new guid for each run keeps this folder separate from any other run.
            string data = Path.Combine(Path.GetTempPath(), "game-start-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
            try
            {
                EngineLoop.Reset();
                Program.buildScene();
                EngineLoop.Run(120);

                Assert.Equal(GameScreen.TitleMenu, Manager.main.gameScreen);
                Assert.True(Manager.streaming.sceneBoot.isLoaded);
                Assert.False(Manager.streaming.sceneWorld.isLoaded);
                Assert.True(Manager.audio && Manager.camera && Manager.cutscene && Manager.feedback && Manager.gameplay
                    && Manager.render && Manager.rumble && Manager.seasons && Manager.ui && Manager.update);
                // A fresh folder has no used slots.
                Assert.Equal(0, Manager.save.usedSlotCount);

                Manager.save.load(1);
                Manager.save.refresh();

                Assert.Equal(1, Manager.save.usedSlotCount);
                // Loading slot 1 and refreshing counts it as used, and it is the newest.
                Assert.Equal(1, Manager.save.lastUsedSlot);
            }
            finally
            {
                // Clearing the variable stops later tests from using this folder, which is deleted
                // next.
                Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
                if (Directory.Exists(data))
                    Directory.Delete(data, true);
            }
        }
    }
}
