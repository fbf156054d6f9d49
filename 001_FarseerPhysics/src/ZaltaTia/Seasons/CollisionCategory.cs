/*
 * Maps each CollisionGroup to a pair of category masks: the category a fixture belongs to and the
 * categories it collides with. The struct wraps that pair and converts implicitly from a group,
 * and an extension applies a group to a body.
 */
using System;
using FarseerPhysics.Dynamics;

namespace ZaltaTia.Seasons
{
    public struct CollisionGroupCategories
    {
        public Category collisionCategories;
        public Category collidesWith;

        public CollisionGroupCategories(CollisionGroup _group)
        {
            CollisionGroupUtility.getCategories(_group, out collisionCategories, out collidesWith);
        }

        public static implicit operator CollisionGroupCategories(CollisionGroup _group)
        {
            return new CollisionGroupCategories(_group);
        }
    }
    
    public static class CollisionGroupUtility
    {
        /// <summary>
        /// This nested class shadows FarseerPhysics.Dynamics.Category inside CollisionGroupUtility,
        /// which is why the engine type is written out in full.
        /// </summary>
        private static class Category
        {
            public const FarseerPhysics.Dynamics.Category Trigger = (FarseerPhysics.Dynamics.Category)(1 << 30);
            public const FarseerPhysics.Dynamics.Category Stim = (FarseerPhysics.Dynamics.Category)(1 << 29);
            public const FarseerPhysics.Dynamics.Category Phantom = (FarseerPhysics.Dynamics.Category)(1 << 28);
            public const FarseerPhysics.Dynamics.Category Camera = (FarseerPhysics.Dynamics.Category)(1 << 27);
        }

        public static void setCollisionGroup(this FarseerPhysics.Dynamics.Body _body, CollisionGroup _group)
        {
            getCategories(_group, out var categories, out var collidesWith);
            _body.CollisionCategories = categories;
            _body.CollidesWith = collidesWith;
        }

        public static void getCategories(CollisionGroup _group, out FarseerPhysics.Dynamics.Category _collisionCategories, out FarseerPhysics.Dynamics.Category _collidesWith)
        {
            switch (_group)
            {
                case CollisionGroup.Default:
                    _collisionCategories = (FarseerPhysics.Dynamics.Category)1;
                    // Int32.MaxValue sets bits 0–30, so this mask includes the four special bits
                    // above.
                    _collidesWith = (FarseerPhysics.Dynamics.Category)Int32.MaxValue;
                    break;
                
                case CollisionGroup.Trigger:
                    _collisionCategories = Category.Trigger;
                    // Trigger and Stim list only Phantom, and Phantom lists both of them, so these
                    // masks pair up in both directions.
                    _collidesWith = Category.Phantom;
                    break;
                
                case CollisionGroup.Stim:
                    _collisionCategories = Category.Stim;
                    _collidesWith = Category.Phantom;
                    break;

                case CollisionGroup.Phantom:
                    _collisionCategories = Category.Phantom;
                    _collidesWith = Category.Trigger | Category.Stim;
                    break;
                
                case CollisionGroup.Camera:
                    _collisionCategories = Category.Camera;
                    _collidesWith = Category.Camera;
                    break;

                case CollisionGroup.NoCollision:
                    // Both masks are zero. The ray and shape casters replace a zero category or
                    // mask with 1 and Int32.MaxValue, so a cast given this group still filters
                    // like Default.
                    _collisionCategories = 0;
                    _collidesWith = 0;
                    break;
                
                default:
                    // Any value not listed throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException(nameof(_group));
            }
        }
    }
}
