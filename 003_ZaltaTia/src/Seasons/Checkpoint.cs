using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// A respawn point in a streaming page. Registered with CheckpointManager while enabled;
    /// validating it makes it the last checkpoint, the one the save resumes from.
    /// </summary>
    public abstract class Checkpoint : BaseMonoBehaviour
    {
        /// <summary>
        /// How validate picks the facing stored with the checkpoint. Left and Right name the side
        /// the player comes from, so it faces away from it.
        /// </summary>
        public enum FacingMode
        {
            PlayerFacing,
            ForceRight,
            Left,
            Right,
        }

        public int id;
        public bool facingRight = true;
        /// <summary>
        /// nearPos is true within this distance of the checkpoint.
        /// </summary>
        public float nearDistance = 10f;

        private StreamingPage m_page;

        /// <summary>
        /// The page whose scene holds this checkpoint, found once the world is there; null
        /// outside any page.
        /// </summary>
        public StreamingPage page
        {
            get
            {
                if (!m_page && Manager.world)
                {
                    m_page = Manager.world.findPage(gameObject.scene);
                }
                return m_page;
            }
        }

        public RegionId regionId { get { return page && page.region ? page.region.id : RegionId.None; } }

        public Vector3 position { get { return transform.position; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            CheckpointManager.register(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            CheckpointManager.unregister(this);
        }

        public bool nearPos(Vector2 _position)
        {
            return (transform.position2d() - _position).sqrMagnitude <= nearDistance * nearDistance;
        }

        public void validate(FacingMode _mode)
        {
            switch (_mode)
            {
                case FacingMode.PlayerFacing:
                    facingRight = Manager.main.player.isFacingRight;
                    break;
                case FacingMode.ForceRight:
                case FacingMode.Left:
                    facingRight = true;
                    break;
                case FacingMode.Right:
                    facingRight = false;
                    break;
            }

            CheckpointManager.validateCheckpoint(id, regionId, page ? page.indexInRegion : -1, facingRight);
        }
    }
}
