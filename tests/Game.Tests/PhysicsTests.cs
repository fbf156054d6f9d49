/*
 * Checks raycasts and sensors in the Farseer physics world. The first test builds a bare world
 * with EngineLoop.Reset and PhysicsWorld.init and adds bodies directly. The others start the game
 * and build geometry from carpet, ribbon and fog helpers. Vector2 is aliased to the XNA type
 * because Farseer uses it and UnityEngine also defines a Vector2.
 */
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using UnityEngine;
using Xunit;
using ZaltaTia.Seasons;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Game.Tests
{
    [Collection("engine")]
    public class PhysicsTests
    {
        /// <summary>
        /// Creates a body at (_x, 0) and attaches _shape to it without cloning. It returns the new
        /// fixture so a test can compare it or change its categories.
        /// </summary>
        private static Fixture addShape(Shape _shape, float _x)
        {
            Body body = new Body(Swing.Farseer.PhysicsWorld.world);
            body.SetTransform(new Vector2(_x, 0f), 0f);
            return body.CreateFixtureNoShapeClone(_shape);
        }

        [Fact]
        public void rayCastHitsTheNearestShapeThatCollidesWithTheRay()
        {
            EngineLoop.Reset();
            new GameObject("physics").AddComponent<PhysicsWorld>().init();
            Fixture ignored = addShape(new CircleShape(0.5f, 1f), 2f);
            // Limiting this circle at x 2 to Cat2 is meant to make the ray pass it, even though it
            // is the nearest shape.
            ignored.CollidesWith = Category.Cat2;
            Fixture box = addShape(new PolygonShape(new Vertices { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) }, 1f), 5f);
            addShape(new CircleShape(0.5f, 1f), 8f);

            RayCastParams cast = new RayCastParams { startPos = new Vector2(0f, 0f), endPos = new Vector2(10f, 0f) };
            RayCastResult result = Swing.Farseer.PhysicsWorld.collision.raycast(ref cast);

            Assert.True(result.success);
            Assert.Same(box, result.fixture);
            // The box is centred at x 5 with a half-width of 0.5, so its near face is at 4.5. On a
            // ray from 0 to 10, that is a fraction of 0.45. The normal points back along -x, and
            // the circle at 8 lies beyond the box.
            Assert.Equal(0.45f, result.toi, 4);
            Assert.Equal(4.5f, result.posAtTOI.x, 4);
            Assert.Equal(-1f, result.normalAtTOI.x, 4);
        }

        /// <summary>
        /// Casts one ray from (_x0, _y0) to (_x1, _y1) against the whole world.
        /// </summary>
        private static RayCastResult rayCast(float _x0, float _y0, float _x1, float _y1)
        {
            RayCastParams cast = new RayCastParams { startPos = new Vector2(_x0, _y0), endPos = new Vector2(_x1, _y1) };
            return Swing.Farseer.PhysicsWorld.collision.raycast(ref cast);
        }

        [Fact]
        public void rayCastStopsAtARibbonWallAndPassesAnOpenCarpetEdge()
        {
            GameTest.start();
            CarpetCollider ground = GameTest.floor(new Vector2(0f, 0f), new Vector2(4f, 0f), new Vector2(8f, 0f));
            // Opens node 1, at x 4, and rebuilds the carpet. A ray down at x 2 still hits the
            // first edge, while a ray down at x 6, over the edge after the open node, finds
            // nothing.
            ground.carpet.nodes[1].open = true;
            ground.carpet.forceUpdate();
            GameObject wall = new GameObject("wall");
            // The object stays inactive until the nodes are set. Unity only runs the enable
            // callbacks of components added to an inactive object once it is activated, so
            // RibbonCollider sees the nodes.
            wall.SetActive(false);
            wall.AddComponent<Ribbon>().nodes = new[] { new Swing.Geometry.SplineNode { pos = new Vector3(10f, 0f, 0f) }, new Swing.Geometry.SplineNode { pos = new Vector3(10f, 5f, 0f) } };
            RibbonCollider ribbon = wall.AddComponent<RibbonCollider>();
            wall.SetActive(true);

            // The ribbon runs from (10, 0) to (10, 5), so a level ray at y 2 hits it at x 10.
            RayCastResult toWall = rayCast(0f, 2f, 20f, 2f);

            Assert.Same(ribbon.fixture, toWall.fixture);
            Assert.Equal(10f, toWall.posAtTOI.x, 4);
            Assert.True(rayCast(2f, 1f, 2f, -1f).success);
            Assert.False(rayCast(6f, 1f, 6f, -1f).success);
        }

        [Fact]
        public void sensorSeesThePlayerPassThroughAndAStimCastReachesItsOffsetPhantom()
        {
            GameTest.start();
            GameTest.floor(new Vector2(-50f, 0f), new Vector2(50f, 0f));
            CarpetStimEmitter fog = GameTest.fog(3f, 5f);
            PlayerController player = GameTest.player(new Vector3(0f, 1f, 0f));
            GameTest.pad().LeftStick.Set(1f, 0f);

            bool entered = false;
            // The loop is capped at 200 frames. It stops once the player passes x 8, after which
            // the player must be off the fog again.
            for (int i = 0; i < 200 && player.transform.position.x < 8f; i++)
            {
                GameTest.frames(1);
                // Fog contact is latched across frames, because it is only true for the frames
                // spent inside the fog.
                entered |= player.isOnFog;
            }
            Assert.True(entered);
            Assert.False(player.isOnFog);

            // The phantom's box, centered 0.5 above the player, spans 0 to 1 up: 0.8 up is inside it only with its center.
            StimUtility.emitStim(new FogStim { sender = fog, state = StimEventState.Enter }, new StimParams(player.transform.position + Vector3.up * 0.8f, new CircleShape(0.1f, 0f)));
            Assert.True(player.isOnFog);
        }
    }
}
