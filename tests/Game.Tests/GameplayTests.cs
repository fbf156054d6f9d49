using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class GameplayTests
    {
        [Fact]
        public void bounceTriggerBouncesThePlayerFallingOnIt()
        {
            GameTest.start();
            var pad = new GameObject("bounce pad");
            pad.SetActive(false);
            GameTest.serialized<BounceTrigger>(pad);
            pad.SetActive(true);
            PlayerController player = GameTest.player(new Vector3(0f, 3f, 0f));
            // A pad with nothing held, so no input moves the player.
            GameTest.pad(); // nothing held

            // Dropped from 3 onto the pad, it goes back up higher than it fell from.
            float top = 0f;
            // Tracks the highest point the player reaches over 100 frames.
            for (int i = 0; i < 100; i++)
            {
                GameTest.frames(1);
                top = Mathf.Max(top, player.transform.position.y);
            }

            // Above 6, twice the height of 3 it was dropped from.
            Assert.True(top > 6f);
        }

        [Fact]
        public void fogZoneSlowsThePlayerRunningIntoIt()
        {
            GameTest.start();
            GameTest.floor(new Vector2(-50f, 0f), new Vector2(50f, 0f));
            GameTest.fog(8f, 40f);
            PlayerController player = GameTest.player(new Vector3(0f, 1f, 0f));
            GameTest.pad().LeftStick.Set(1f, 0f);

            GameTest.frames(40);
            // The speed after 40 frames of running.
            float clear = player.actualSpeed;
            GameTest.frames(60);

            Assert.True(player.isOnFog);
            // Under half that clear speed, a slow-down the fog curve's floor of 0.3 allows.
            Assert.True(player.actualSpeed < clear * 0.5f);
        }
    }
}
