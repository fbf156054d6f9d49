namespace ZaltaTia.Seasons
{
    /// <summary>
    /// The sensor a character carries so that triggers and stims find it. isBullet marks fast
    /// movers.
    /// </summary>
    public abstract class Phantom : BaseSensor
    {
        public bool isBullet;

        protected override CollisionGroup collisionGroup { get { return CollisionGroup.Phantom; } }
    }
}
