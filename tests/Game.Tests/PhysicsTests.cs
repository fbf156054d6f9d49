using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using UnityEngine;
using Xunit;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Game.Tests
{
    [Collection("engine")]
    public class PhysicsTests
    {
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
            ignored.CollidesWith = Category.Cat2;
            Fixture box = addShape(new PolygonShape(new Vertices { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) }, 1f), 5f);
            addShape(new CircleShape(0.5f, 1f), 8f);

            RayCastParams cast = new RayCastParams { startPos = new Vector2(0f, 0f), endPos = new Vector2(10f, 0f) };
            RayCastResult result = Swing.Farseer.PhysicsWorld.collision.raycast(ref cast);

            Assert.True(result.success);
            Assert.Same(box, result.fixture);
            Assert.Equal(0.45f, result.toi, 4);
            Assert.Equal(4.5f, result.posAtTOI.x, 4);
            Assert.Equal(-1f, result.normalAtTOI.x, 4);
        }
    }
}
