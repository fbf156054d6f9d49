using InControl;
using Swing.Farseer.Stick;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class PlayerTests
    {
        [Fact]
        public void padRunsThePlayerAlongTheFloorWithoutSittingThenJumpsAndLands()
        {
            GameTest.start();
            GameTest.floor(new Vector2(-50f, 0f), new Vector2(50f, 0f));
            PlayerController player = GameTest.player(new Vector3(0f, 1f, 0f));
            InputDevice pad = GameTest.pad();
            pad.LeftStick.Set(1f, 0f);

            // Held past the second the player waits before sitting.
            for (int i = 0; i < 90; i++)
            {
                GameTest.frames(1);
                Assert.Equal("StateIdle", GameTest.state(player));
            }
            Assert.True(player.transform.position.x > 8f);

            pad.Action1.RawValue = 1f;
            float top = 0f;
            for (int i = 0; i < 180; i++)
            {
                GameTest.frames(1);
                top = Mathf.Max(top, player.transform.position.y);
            }

            Assert.True(top > 3f);
            Assert.Equal("StateIdle", GameTest.state(player));
            Assert.Equal(0.5f, player.transform.position.y, 3);
        }

        [Fact]
        public void playerRunsDownAStepAndStopsAgainstAWall()
        {
            GameTest.start();
            CarpetCollider ground = GameTest.floor(new Vector2(-20f, 0f), new Vector2(3f, 0f), new Vector2(3f, -1f), new Vector2(10f, -1f), new Vector2(10f, 5f));
            PlayerController player = GameTest.player(new Vector3(0f, 1f, 0f));
            GameTest.pad().LeftStick.Set(1f, 0f);

            Assert.True(new StickEdge(ground.fixture, 0).next.isLedgeCorner);
            Assert.True(new StickEdge(ground.fixture, 2).next.isBowl);
            GameTest.frames(150);
            for (int i = 0; i < 30; i++)
            {
                GameTest.frames(1);
                Assert.Equal("StateIdle", GameTest.state(player));
            }
            Assert.InRange(player.transform.position.x, 9f, 9.6f);
            Assert.Equal(-0.5f, player.transform.position.y, 3);
        }
    }
}
