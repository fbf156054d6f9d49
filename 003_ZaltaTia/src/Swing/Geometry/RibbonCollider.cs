using ZaltaTia.Seasons;

namespace Swing.Geometry
{
    using GameMaterial = ZaltaTia.Seasons.GameMaterial;

    /// <summary>
    /// Marks a ribbon as solid for the game, with the material its surface is made of.
    /// </summary>
    public abstract class RibbonCollider : RibbonComponent
    {
        /// <summary>
        /// Which faces of the ribbon collide.
        /// </summary>
        public enum CollisionSide
        {
            TopOnly,
            BottomOnly,
            DoubleSided
        }

        public CollisionSide collisionSide = CollisionSide.TopOnly;
        public GameMaterial gameMaterial;
    }
}
