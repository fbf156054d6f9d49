/*
 * Checks three render paths: the bloom blending of a render settings zone, the season-change
 * notifications together with the camera render position, and the mesh width of a configurable
 * ribbon renderer. The class registers itself as a season listener. It records each instant change
 * in told so the test can read the order of calls.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;

namespace Game.Tests
{
    [Collection("engine")]
    public class RenderTests : ISeasonInstantChangeListener
    {
        /// <summary>
        /// Holds the seasons in the order they reached onSeasonInstantChange. Editor changes are
        /// ignored.
        /// </summary>
        readonly List<Season> told = new List<Season>();

        public void onSeasonInstantChange(Season _season) { told.Add(_season); }
        public void onEditorSeasonInstantChange(Season _season) { }

        [Fact]
        public void aRenderSettingsZoneBlendsBloomByTheCameraDistance()
        {
            GameTest.start();
            var settings = ScriptableObject.CreateInstance<RenderSettingsData>();
            Program.fillDefaults(settings, 0);
            Program.set(settings, "overrideGlobalBloom", true);
            ((BloomParameters)Program.get(settings, "globalBloomParameters")).bloomIntensity = 2.5f;
            var go = new GameObject("zone");
            go.SetActive(false);
            var rect = go.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(2f, 2f);
            // The 2 by 2 zone centred 3 units from the camera has its edge 2 units away, inside
            // the 4 unit blend radius.
            rect.position = Manager.camera.position + new Vector3(3f, 0f, 0f);
            var zone = go.AddComponent<RenderSettingsZone>();
            zone.renderSettings = settings;
            zone.blendRadius = 4f;
            go.SetActive(true);

            // 2 units out of a 4 unit radius: half the zone's bloom over the default 0.5.
            GameTest.frames(1);
            // 0.5 + (2.5 − 0.5) × 0.5 gives 1.5.
            Assert.Equal(1.5f, Manager.render.getBloomParameters().bloomIntensity, 3);
            rect.position = Manager.camera.position;
            GameTest.frames(1);
            Assert.Equal(2.5f, Manager.render.getBloomParameters().bloomIntensity, 3);
        }

        [Fact]
        public void theCameraRendererDrawsBothSeasonsOfATransitionFromTheCameraPosition()
        {
            GameTest.start();
            Manager.seasons.register((ISeasonInstantChangeListener)this);
            var from = Manager.seasons.season;
            // Whichever season is current, the target season differs from it, so a transition
            // always happens.
            var to = from == Season.Winter ? Season.Spring : Season.Winter;
            Manager.seasons.setSeason(to, Manager.feedback.globalFeedbackPlayer);

            GameTest.frames(1);
            // After one frame both the old and the new season must have been reported, in that
            // order.
            Assert.Equal(new[] { from, to }, told);
            // The inverse view matrix maps the camera origin to its world position, which must
            // match renderPosition to within 1e-3.
            Assert.True(Vector3.Distance(Manager.camera.renderPosition, Camera.main.worldToCameraMatrix.inverse.MultiplyPoint(Vector3.zero)) < 1e-3f);
        }

        // A configurable ribbon renderer's entry of width 2 at a profile ratio of a half builds a mesh 1 wide.
        [Fact]
        public void aConfigurableRibbonRendererBuildsAnEntryAtItsProfileRatio()
        {
            GameTest.start();
            var go = new GameObject("ribbon");
            // The object stays inactive while nodes, filters and segments are set. Activation runs
            // OnEnable, which calls buildMeshes once everything is in place.
            go.SetActive(false);
            go.AddComponent<Ribbon>().nodes = new[] { new Swing.Geometry.SplineNode { pos = Vector3.zero }, new Swing.Geometry.SplineNode { pos = new Vector3(4f, 0f, 0f) } };
            var renderer = go.AddComponent<RibbonConfigurableRenderer>();
            renderer.meshFilters = new[] { go.AddComponent<MeshFilter>() };
            renderer.segments = new[] { new Swing.Geometry.RibbonConfigurableRenderer.SegmentData { width = 2f, extrusionProfileRatio = 0.5f } };
            go.SetActive(true);

            // getMesh returns meshFilters[0].sharedMesh, which was filled when the renderer was
            // enabled.
            Mesh mesh = renderer.getMesh(0);
            Assert.Equal(1f, mesh.bounds.size.y, 3);
        }
    }
}
