namespace ZaltaTia.Seasons {

    using UnityEngine;

    public abstract class WindLeafSpawner : BaseMonoBehaviour, ISeasonTransitionEndListener {

        /// <summary>
        /// prefab of the leaf that is attached to the tip of the waterfall
        /// </summary>
        [Asset]
        public WindLeaf prefab;
        /// <summary>
        /// we need a reference to the waterfall so we can offset the spawned leaf inwards
        /// to prevent z-fighting issues.
        /// </summary>
        public Swing.Geometry.Ribbon ribbon;
        public Swing.Geometry.RibbonAttachPoint attachPoint;
        public Transform spawnRoot;
        public float spawnDepth = 0.02f;
        public SeasonMask spawnMask = SeasonMask.Summer;

        /// <summary>
        /// prevent the leaf from being deleted when the season change callback is fired
        /// </summary>
        [SerializeField]
        WindLeaf lastSpawnedLeaf;

        public void detach(WindLeaf _leaf) {
            // Clears the reference only for the current leaf, so an older leaf cannot unlink a
            // newer one.
            if (lastSpawnedLeaf == _leaf) lastSpawnedLeaf = null;
        }

        void attach() {
            if (!lastSpawnedLeaf) return;
            attachPoint.enabled = false;
            lastSpawnedLeaf.spawner = this;
            attachPoint.forceUpdatePivot();
            // Only z is overridden, using spawnDepth, so the leaf sits at a fixed depth relative
            // to the ribbon.
            lastSpawnedLeaf.transform.position = spawnRoot.position.z(ribbon.transform.position.z + spawnDepth);
        }

        protected override void OnEnable() {
            base.OnEnable();
            Manager.seasons.register((ISeasonTransitionEndListener)this);
            // Re-links a leaf kept through serialization when the component is enabled again.
            attach();
        }

        protected override void OnDisable() {
            base.OnDisable();
            Manager.seasons.unregister((ISeasonTransitionEndListener)this);
        }

        void ISeasonTransitionEndListener.onSeasonTransitionEnd(Season _from, Season _to) {
            // Only transitions into summer spawn a leaf, and spawnMask is checked again after
            // this.
            if (!_to.isSummer()) return;
            trySpawnLeaf();
        }

        void trySpawnLeaf() {

            // some other leaf is already attached so dont overlap
            if (lastSpawnedLeaf) return;

            // ensure spawned leaf is only attached in certain seasons
            if (!spawnMask.hasFlag(Manager.seasons.season)) return;

            // The parent and start state are set inside the init callback, before attach runs.
            lastSpawnedLeaf = instantiate(prefab, i => {
                i.transform.parent = transform.parent;
                i.startState = WindLeaf.StartState.UnbornOnSpawner;
                i.spawner = this;
            });
            attach();
        }
    }
}
