/*
 * Drives a player along a 200 unit floor with a virtual pad and checks that the game camera starts
 * at the spawn with a view 15 units high, follows the player's x, counts bounds overlapping its
 * right edge as in view and zooms to a 30 unit view once a camera zone with a zoom override is
 * active.
 */
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    [Collection("engine")]
    public class CameraTests
    {
        [Fact]
        public void theCameraFollowsThePlayerAndAZoneZoomsIt()
        {
            GameTest.start();
            GameTest.floor(new Vector2(-100f, 0f), new Vector2(100f, 0f));
            var player = GameTest.player(new Vector3(0f, 1f, 0f));
            var spawn = new GameObject("spawn").transform;
            spawn.position = new Vector3(-20f, 1f, 0f);
            player.initIdle(spawn);
            GameTest.frames(2);
            Assert.Equal(-20f, Manager.camera.position.x, 1);
            Assert.Equal(15f, Manager.camera.currentRect.height, 1);

            var pad = GameTest.pad();
            pad.LeftStick.Set(1f, 0f);
            // 120 frames of full right stick and then 300 still frames let the player move and the
            // camera settle before the positions are compared.
            GameTest.frames(120);
            pad.LeftStick.Set(0f, 0f);
            GameTest.frames(300);
            Assert.True(player.transform.position.x > -10f);
            // With precision 0 the two values are rounded to whole units before comparing.
            Assert.Equal(player.transform.position.x, Manager.camera.position.x, 0);
            // Bounds reaching into the view from its right edge are in view.
            var rect = Manager.camera.currentRect;
            // The box spans xMax - 0.6 to xMax + 1.4, so only 0.6 units of it lie inside the view.
            Assert.True(Manager.camera.contains(new Bounds(new Vector3(rect.xMax + 0.4f, rect.center.y, 0f), new Vector3(2f, 2f, 0f))));

            var go = new GameObject("zone");
            go.SetActive(false);
            var zone = GameTest.serialized<CameraZone>(go);
            zone.rectTransform = go.AddComponent<RectTransform>();
            zone.rectTransform.sizeDelta = new Vector2(400f, 100f);
            (zone.overrideZoom, zone.zoom) = (true, 30f);
            go.SetActive(true);
            GameTest.frames(400);
            Assert.Equal(30f, Manager.camera.currentRect.height, 0);
        }
    }
}
