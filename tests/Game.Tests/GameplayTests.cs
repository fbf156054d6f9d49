/*
 * Builds small scenes from code with GameTest helpers, runs them for a number of frames, and
 * checks the player's or an object's state. The scenes cover a bounce pad, a fog zone, a pair of
 * teleport plants, and an icicle through the seasons. Each test starts with GameTest.start. The
 * pad and stick values set through GameTest.pad drive the player.
 */
using UnityEngine;
using Xunit;
using ZaltaTia;
using ZaltaTia.Seasons;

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
            // Unity delays Awake and OnEnable on an inactive object, so whatever
            // GameTest.serialized sets up is in place before they run.
            pad.SetActive(false);
            GameTest.serialized<BounceTrigger>(pad);
            pad.SetActive(true);
            PlayerController player = GameTest.player(new Vector3(0f, 3f, 0f));
            GameTest.pad(); // nothing held

            // Dropped from 3 onto the pad, it goes back up higher than it fell from.
            float top = 0f;
            // Over 100 frames the highest y the player reaches is kept, whenever it happens.
            for (int i = 0; i < 100; i++)
            {
                GameTest.frames(1);
                top = Mathf.Max(top, player.transform.position.y);
            }

            // The player was dropped from 3, so a peak above 6 is more than twice the starting
            // height.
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

            // After 40 frames of holding right, the player's speed is recorded as its speed on
            // clear ground, before entering the fog.
            GameTest.frames(40);
            float clear = player.actualSpeed;
            GameTest.frames(60);

            Assert.True(player.isOnFog);
            // The player must be in fog and running at under half the recorded speed.
            Assert.True(player.actualSpeed < clear * 0.5f);
        }

        // The player running into a teleport plant's trigger stays in the teleport for the plant's time, then
        // stands at the other plant of the pair.
        [Fact]
        public void aTeleportPlantSendsThePlayerToItsPairAfterItsTime()
        {
            GameTest.start();
            GameTest.floor(new Vector2(-50f, 0f), new Vector2(50f, 0f));
            // Builds a trigger and a plant at (x, 1, 0). The trigger's sendMessageRoot is the
            // plant's object, so the plant receives the trigger's messages.
            TeleportPlant plant(float _x, TeleportPlant _other)
            {
                var trigger = GameTest.add<Trigger>("trigger");
                var p = GameTest.add<TeleportPlant>("plant", null, ("trigger", trigger), ("other", _other));
                (trigger.sendMessageRoot, p.transform.position, trigger.transform.position) = (p.gameObject, new Vector3(_x, 1f, 0f), new Vector3(_x, 1f, 0f));
                return p;
            }
            var from = plant(4f, null);
            // The second plant at x 30 points back to the first. The first one's other can be set
            // only once the second exists.
            from.other = plant(30f, from);
            PlayerController player = GameTest.player(new Vector3(0f, 1f, 0f));
            GameTest.pad().LeftStick.Set(1f, 0f);

            int teleporting = 0;
            // Running alone would not reach x 20 soon, so the loop stops early once the player has
            // been moved past it.
            for (int i = 0; i < 120 && player.transform.position.x < 20f; i++)
            {
                GameTest.frames(1);
                if (GameTest.state(player) == "StateTeleport")
                    teleporting++;
            }

            Assert.InRange(player.transform.position.x, 29f, 31f);
            // The time spent in StateTeleport is the counted frames times deltaTime and must be
            // about a tenth of a second.
            Assert.InRange(teleporting * Time.deltaTime, 0.09f, 0.15f);
        }

        // An icicle hung under a branch away from the world's origin stays where it hangs when winter comes,
        // falls onto the ground under it when yapped, and takes its collider away with it when winter ends.
        [Fact]
        public void anIcicleFallsFromWhereItHangsAndLeavesNoColliderOutOfWinter()
        {
            GameTest.start();
            GameTest.floor(new Vector2(0f, 0f), new Vector2(20f, 0f));
            Feedback.bank.stalactite.touchGround = ScriptableObject.CreateInstance<FeedbackController>();
            var branch = new GameObject("branch").transform;
            // The branch sits at (10, 5, 0), so frozen is at (10, 8, 0) and target is at (10, 7,
            // 0), one unit under frozen.
            branch.position = new Vector3(10f, 5f, 0f);
            var frozen = new GameObject("frozen").transform;
            frozen.SetParent(branch, false);
            frozen.localPosition = new Vector3(0f, 3f, 0f);
            var target = new GameObject("target").transform;
            target.SetParent(frozen, false);
            target.localPosition = new Vector3(0f, -1f, 0f);
            // A short floor segment parented to the branch serves as the icicle's collider.
            var body = GameTest.floor(new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f));
            body.transform.SetParent(branch, false);
            var icicle = GameTest.add<Stalactite>("icicle", branch, ("frozenPart", frozen), ("unfrozenPart", new GameObject("unfrozen").transform),
                ("phantom", GameTest.add<Phantom>("phantom")), ("collider", body), ("collisionTarget", target));
            GameTest.frames(1);

            Manager.seasons.setSeason(Season.Winter, Manager.feedback.globalFeedbackPlayer);
            GameTest.frames(80);
            Assert.Equal(new Vector3(10f, 8f, 0f), frozen.position);
            ((IEventListener<YapStim>)icicle).onEvent(new YapStim { state = StimEventState.Enter });
            GameTest.frames(60);
            // Frozen drops 7 units, to y 1, which puts target at y 0, the level of the floor below
            // it.
            Assert.Equal(new Vector3(10f, 1f, 0f), frozen.position);
            Assert.True(body.enabled);

            Manager.seasons.setSeason(Season.Spring, Manager.feedback.globalFeedbackPlayer);
            GameTest.frames(80);
            // Out of winter the collider is switched off.
            Assert.False(body.enabled);
        }
    }
}
