/*
 * Drives the player with a simulated pad on carpet floors. The tests check the state-machine state
 * by name, and check positions after a given number of frames. While standing, the player's y sits
 * 0.5 above the floor, so the expected heights follow from the floor heights.
 */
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
            // After 90 frames of full stick, the player has run past x 8.
            Assert.True(player.transform.position.x > 8f);

            // The take-off clip's Jump event lifts the player off, before the half second the game waits without it.
            pad.Action1.RawValue = 1f;
            // Twenty frames after the jump press, the player is already in StateFall.
            GameTest.frames(20);
            Assert.Equal("StateFall", GameTest.state(player));
            float top = 0f;
            for (int i = 0; i < 160; i++)
            {
                GameTest.frames(1);
                top = Mathf.Max(top, player.transform.position.y);
            }

            Assert.True(top > 3f);
            Assert.Equal("StateIdle", GameTest.state(player));
            // Landing on the floor at y 0 leaves the player at 0.5.
            Assert.Equal(0.5f, player.transform.position.y, 3);
        }

        [Fact]
        public void playerRunsDownAStepAndStopsAgainstAWall()
        {
            GameTest.start();
            // The floor is flat to x 3, steps down to y -1, runs flat to x 10, then rises as a
            // wall to y 5.
            CarpetCollider ground = GameTest.floor(new Vector2(-20f, 0f), new Vector2(3f, 0f), new Vector2(3f, -1f), new Vector2(10f, -1f), new Vector2(10f, 5f));
            PlayerController player = GameTest.player(new Vector3(0f, 1f, 0f));
            GameTest.pad().LeftStick.Set(1f, 0f);

            // The corner after edge 0 is the top of the step, a ledge corner. The corner after
            // edge 2 is at the foot of the wall, a bowl.
            Assert.True(new StickEdge(ground.fixture, 0).next.isLedgeCorner);
            Assert.True(new StickEdge(ground.fixture, 2).next.isBowl);
            GameTest.frames(150);
            for (int i = 0; i < 30; i++)
            {
                GameTest.frames(1);
                Assert.Equal("StateIdle", GameTest.state(player));
            }
            // The player stops just short of the wall at x 10, standing at -1 + 0.5.
            Assert.InRange(player.transform.position.x, 9f, 9.6f);
            Assert.Equal(-0.5f, player.transform.position.y, 3);
        }

        // The U-turn clip's EndUturn event gives the input back and the state's exit ends the turn.
        [Fact]
        public void thePlayerRunningRightTurnsAroundAndRunsLeft()
        {
            GameTest.start();
            GameTest.floor(new Vector2(-50f, 0f), new Vector2(50f, 0f));
            PlayerController player = GameTest.player(new Vector3(0f, 1f, 0f));
            InputDevice pad = GameTest.pad();
            pad.LeftStick.Set(1f, 0f);
            GameTest.frames(60);
            // The position where the stick is reversed, to measure the run back to the left.
            float turnedAt = player.transform.position.x;

            pad.LeftStick.Set(-1f, 0f);
            GameTest.frames(90);

            Assert.False(player.isUTurning || player.isFacingRight);
            // After the turn, the player is no longer turning, faces left and has run more than 3
            // units back.
            Assert.True(player.transform.position.x < turnedAt - 3f);
        }

        // The climb state's enter sets the player on the ledge, its clip's EndClimb event gives it back to idle.
        [Fact]
        public void aLedgeGrabbedAtTheTopOfAJumpIsClimbedOnto()
        {
            GameTest.start();
            // A wall at x 8 rises to a ledge at y 5.8.
            GameTest.floor(new Vector2(-50f, 0f), new Vector2(8f, 0f), new Vector2(8f, 5.8f), new Vector2(50f, 5.8f));
            PlayerController player = GameTest.player(new Vector3(0f, 1f, 0f));
            InputDevice pad = GameTest.pad();
            pad.LeftStick.Set(1f, 0f);
            GameTest.frames(30);
            pad.Action1.RawValue = 1f;
            bool grabbed = false;
            for (int i = 0; i < 150; i++)
            {
                GameTest.frames(1);
                grabbed |= GameTest.state(player) == "StateGrab";
            }

            Assert.True(grabbed);
            Assert.Equal("StateIdle", GameTest.state(player));
            // 5.8 + 0.5: the player stands on the ledge, past the wall at x 8.
            Assert.Equal(6.3f, player.transform.position.y, 3);
            Assert.True(player.transform.position.x > 8f);
        }
    }
}
