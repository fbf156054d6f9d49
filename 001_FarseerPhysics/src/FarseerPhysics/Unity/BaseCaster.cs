/*
 * Base for the casters, holding the physics world they all query.
 */
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Unity
{
    abstract class BaseCaster
    {
        protected readonly World world;
        
        protected BaseCaster(World _world)
        {
            world = _world;
        }
    }
}
