namespace ZaltaTia.Seasons {
    using Ribbon = Swing.Geometry.Ribbon;

    using System.Collections.Generic;
    using UnityEngine;
    using Swing;
    using Swing.Geometry;

    /// <summary>
    /// Base class for a component that spawns various pieces from a prefab.
    /// Is used for both the curtains on a waterfall and the christmas lights in the winter.
    /// </summary>
    public abstract class WaterfallSpawner : RibbonComponent {

        /// <summary>
        /// Because nested classes can't be serialized in Unity's inspector...
        /// </summary>
        [System.Serializable]
        public class SpawnTrack {
            public string name;
            /// <summary>
            /// Override sprite definition, basically in case one track should spawn different sprites than other tracls
            /// </summary>
            [CanBeNull]
            public SpawnerSpriteSet sprites;
            /// <summary>
            /// by default all spawns mesh on their track
            /// </summary>
            public SpawnFlip flip = SpawnFlip.Never;
            [Range(-0.5f, 0.5f)]
            public FloatRange widthRange = new FloatRange(-.5f, .5f);
            public AngleRange angleRange = new AngleRange(Angle.fromDegrees(-15f), Angle.fromDegrees(15f));
            public FloatRange visualScaleRange = new FloatRange(1f, 1f);
            /// <summary>
            /// Information copied over from the SpawnerSpriteSet, for efficiency.
            /// </summary>
            internal float pivotOffsetMultiplier = 1f;
            internal RandomSeeder random;
        }

        public enum SpaceScaling {
            None,
            Scale,
            InverseScale
        }

        public enum SpawnFlip {
            Never,
            Always,
            Random
        }

        /// <summary>
        /// acceptable fluctuation in transverse from the ribbon
        /// </summary>
        public float width = 1f;
        /// <summary>
        /// acceptable fluctuation in space between spawns
        /// </summary>
        public FloatRange spacing = new FloatRange(1f, 2f);
        public float scale = 1f;
        public FloatRange scaleMultiplier = new FloatRange(.5f, 1.5f);
        public SpawnTrack[] tracks = new SpawnTrack[] { new SpawnTrack() };
        protected readonly List<Spawn> spawns = new List<Spawn>(); // runtime data
        readonly SpawnPool spawnPool = new SpawnPool();

        public Waterfall waterfall;
        /// <summary>
        /// Which face of the ribbon do we spawn from, the base or the tip?
        /// </summary>
        public bool spawnFromBase = false;
        public SpaceScaling scaleSpacing = SpaceScaling.None;
        public Angle angleOffset;
        /// <summary>
        /// In case the prefab doesn't know which sprite to pick, pick a random one from a set
        /// defined by this array
        /// </summary>
        [CanBeNull]
        public SpawnerSpriteSet sprites;
        public WaterfallSpawnAI prefab;
        /// <summary>
        /// Give it a sorting order to be rendered in/out
        /// </summary>
        public bool reverseSortOrder;

        /// <summary>
        /// Add some randomness between generations
        /// </summary>
        public RandomSeeder randomSeed;

        /// <summary>
        /// Cursor values between 0.0 and 1.0. Can be used to determine the length
        /// of the curtain.
        /// </summary>
        [Range(0, 1)]
        public FloatRange lengthCursor = new FloatRange(0, 1);

        private Transform spawnRoot;
        private static int counter = 0;
        [System.NonSerialized] private float m_cursor = 1f;

        // optimization for the world space culling:
        public bool useRibbonCursor = false;
        [System.NonSerialized] private float openDist;

        // optimization for local space culling:
        public float boundsWidth = 1f;
        public float boundsMultiplier = 1.2f;
        private Bounds bounds;

        protected override void OnDestroy() {
            base.OnDestroy();
            destroySpawns();
        }

        /// <summary>
        /// The owner must be set before the first acquire, because creating an item calls
        /// owner.getSpawnGO.
        /// </summary>
        void setupPool() {
            spawnPool.owner = this;
        }

        void clearSpawns() {
            foreach (var spawn in spawns) {
                spawnPool.release(spawn);
            }
            spawns.Clear();
        }

        public void destroySpawns() {
            // Spawns are released first, then the pool destroys its objects, and finally the root
            // is destroyed.
            clearSpawns();
            spawnPool.clear();
            destroyGameObject(ref spawnRoot);
        }

        void setupSpawnRoot() {
            if (!spawnRoot) {
                // An existing "spawns" child is reused, so rebuilding does not create a second
                // root.
                spawnRoot = transform.Find("spawns") ?? new GameObject("spawns").transform;
                spawnRoot.SetParent(transform, false);
            }
        }

        WaterfallSpawnAI getSpawnGO() {
            var ret = instantiate(prefab, spawnRoot);
            // The counter is static, so names stay unique across all spawners.
            ret.name = "spawn " + (counter++);
            return ret;
        }

        void buildSpawns() {
            
            setupPool();
            setupSpawnRoot();
            // Pooled spawns are released before acquiring again, so a rebuild reuses the existing
            // GameObjects instead of creating new ones.
            clearSpawns();

            // Initialize randoms
            randomSeed.reset();
            foreach (var track in tracks) {
                // Each track gets its own seeder, drawn in order from the master seed after reset,
                // so one seed always rebuilds the same layout. Tracks draw independently of each
                // other, but reordering tracks changes which seed each one gets.
                track.random = new RandomSeeder(randomSeed.nextInt());
            }

            // The spawn range is scaled by both the ribbon's cursor and this spawner's cursor.
            // Example: totalLength 10, ribbon.lengthCursor 0.8 and lengthCursor 0.25..1 give
            // distances 2..8.
            float distMin = ribbon.totalLength * ribbon.lengthCursor * lengthCursor.min;
            float distMax = ribbon.totalLength * ribbon.lengthCursor * lengthCursor.max;

            foreach (var track in tracks) {
                float dist = distMin;
                // The loop ends because every step adds a positive spawnWidth. The last spawn may
                // start just before distMax and extend past it.
                while (dist < distMax) {

                    var spawn = spawnPool.acquire();
                    spawns.Add(spawn);

                    // Pick some random values
                    spawn.track = track;
                    var r = track.random;
                    spawn.dist = dist;
                    spawn.extrusion = r.nextFloat(track.widthRange) * width;
                    spawn.scaleMultiplier = r.nextFloat(scaleMultiplier) * scale;
                    spawn.visualScaleMultiplier = r.nextFloat(track.visualScaleRange);
                    spawn.angleOffset = r.nextAngle(track.angleRange) + angleOffset;
                    switch (track.flip) {
                        case SpawnFlip.Never:
                            spawn.flipSign = 1;
                            break;
                        case SpawnFlip.Always:
                            spawn.flipSign = -1;
                            break;
                        case SpawnFlip.Random:
                            spawn.flipSign = r.nextBool() ? 1 : -1;
                            break;
                    }
                    // Pick sprite to use for this spawn
                    var set = track.sprites ?? sprites;
                    // Either track.sprites or sprites must be set. The multiplier is written again
                    // for every spawn, so the track keeps the value from the set it used last.
                    track.pivotOffsetMultiplier = set.pivotOffsetMultiplier;
                    spawn.spriteData = r.nextItem(set.sprites);
                    var db = spawn.spriteData.bounds;
                    var min = (Vector2)db.min;
                    var max = (Vector2)db.max;
                    // Compute which extreme corner is highest with reference to its own direction
                    // So for example: if the texture is drawn at an offset and a rotation, which
                    // point of what texture is the highest?
                    var c1 = new Vector2(min.x, min.y).rotate(spawn.angleOffset);
                    var c2 = new Vector2(min.x, max.y).rotate(spawn.angleOffset);
                    var c3 = new Vector2(max.x, max.y).rotate(spawn.angleOffset);
                    var c4 = new Vector2(max.x, min.y).rotate(spawn.angleOffset);
                    // The most extreme left and right corner in "rotated space"
                    var lowestPivotPoint = Mathf.Min(c1.x, Mathf.Min(c2.x, Mathf.Min(c3.x, c4.x)));
                    var highestDistPoint = Mathf.Max(c1.x, Mathf.Max(c2.x, Mathf.Max(c3.x, c4.x)));

                    // Map the extremities to worldspace so the offset can be taken into account when
                    // computing the next spawn distance
                    Vector3 outPos, outRight, outUp, outDir;
                    float outScale;
                    ribbon.getTransformAtDistance(spawn.dist, out outPos, out outRight, out outUp, out outDir, out outScale);
                    // This shifts the piece along the ribbon so its leftmost rotated corner, not
                    // its pivot, sits at dist. Example: lowest x -0.3, outScale 2 and
                    // scaleMultiplier 1 give an offset of 0.6 along outRight.
                    spawn.offset = -lowestPivotPoint * outScale * spawn.scaleMultiplier * outRight;

                    spawn.tween = ribbon.getTween(dist);

                    // Example: rotated extents -0.3..0.5 with outScale 2 give a width of 1.6. A
                    // random spacing of 1.2 then moves the next spawn 2.8 further along.
                    var spawnWidth = (highestDistPoint - lowestPivotPoint) * outScale;
                    var randomSpacing = r.nextFloat(spacing);
                    // With InverseScale and scale 0, the spacing becomes infinite, so only one
                    // spawn is placed per track.
                    switch (scaleSpacing) {
                        case SpaceScaling.Scale:
                            randomSpacing *= scale;
                            break;
                        case SpaceScaling.InverseScale:
                            randomSpacing /= scale;
                            break;
                    }                    
                    // Spacing may be negative so that neighbours overlap. The guard below only
                    // catches a total below zero.
                    spawnWidth += randomSpacing;

                    // This is just to make sure we don't spawn all kinds of modified prefabs at the same
                    // distance (there would be a gap for a split second)
                    if (spawnWidth < 0f) spawnWidth = 0.1f;

                    // increment
                    dist += spawnWidth;
                }
            }

            // Sort all the spawns by their distance, to the extreme
            spawns.Sort((a, b) => a.dist.CompareTo(b.dist));

            // Setup sorting order, batching by texture atlas, and set parent
            if (reverseSortOrder) {
                // The sort above is needed because tracks are appended one after another, so their
                // distances interleave. Here the farthest spawn is drawn first.
                for (int i = 0, iMax = spawns.Count; i < iMax; i++) {
                    var spawn = spawns[i];
                    (spawn.ai.renderer).sortingOrder = ((iMax - 1) - i);
                }
            }
            else {
                for (int i = 0, iMax = spawns.Count; i < iMax; i++) {
                    var spawn = spawns[i];
                    (spawn.ai.renderer).sortingOrder = i;
                }
            }

            // Trim pool to actual count, removing spawns that don't fit on the ribbon 
            spawnPool.trim(spawns.Count);
            // Subclasses see the final, sorted list with sorting orders already assigned.
            onSpawn();

            // Forces the transforms once so newly placed spawns are positioned even when the
            // bounds are culled.
            updateSpawns(_updateTransform: true);
        }

        protected virtual void onSpawn() { }

        /// <summary>
        /// When spawnFromBase is false the value is stored inverted, so reading it back does not
        /// round-trip. Example: setting 0.3 reads back 0.7.
        /// </summary>
        public float cursor {
            get { return m_cursor; }
            set { m_cursor = this.spawnFromBase ? value : (1f - value); }
        }

        void updateSpawns(bool _updateTransform = true) {
            // This goes through the setter, so the inversion also applies to the ribbon's cursor.
            if (useRibbonCursor) cursor = ribbon.lengthCursor;
            // openDist is measured along the full ribbon length, the same units as each spawn's
            // dist.
            openDist = cursor * ribbon.totalLength;
            float dt = Time.deltaTime;
            for (int i = 0, iMax = spawns.Count; i < iMax; i++) {
                spawns[i].update(dt, _updateTransform);
            }
        }

        public void reseed() {
            randomSeed.reseed();
            buildSpawns();
        }

        public void forceBuildSpawns() {
            buildSpawns();
        }

        void computeBounds() {
            bounds = ribbon.computeBounds(boundsWidth * 0.5f);
            // Bounds are built in ribbon-local space and only then moved to world space. They are
            // computed only in Start, so later movement of the ribbon does not update them.
            bounds.size *= boundsMultiplier;
            bounds = transform.transformBounds(bounds);
        }

        protected override void Start() {
            base.Start();

            computeBounds();
            buildSpawns();
        }

        protected override void Update() {
            base.Update();
            // only update the transforms while the ribbon is tweening and its bounds are visible
            bool forceUpdate = ribbon.allowTweening && FrustumCulling.isVisible(bounds);
            // State updates still run every frame, so pieces open and close even when their
            // transforms are not refreshed.
            updateSpawns(forceUpdate);
        }

        /// <summary>
        /// Pool callbacks forward to the Spawn lifecycle and keep owner assigned for both new and
        /// reused items.
        /// </summary>
        class SpawnPool : ComplexPool<Spawn> {
            public WaterfallSpawner owner;
            protected override void onCreateItem(Spawn _spawn) {
                _spawn.owner = this.owner;
                _spawn.onCreate();
            }
            protected override void onDestroyItem(Spawn _spawn) {
                _spawn.onDestroy();
            }
            protected override void onAcquireItem(Spawn _spawn) {
                _spawn.owner = this.owner;
                _spawn.onAcquire();
            }
            protected override void onReleaseItem(Spawn _spawn) {
                _spawn.onRelease();
            }
        }

        /// <summary>
        /// This class only exists to avoid having to set several variables over and over again to compute spawn positions /
        /// to generate the meshes. It avoids passing lots of variables back and forth.
        /// </summary>
        protected class Spawn {
            public WaterfallSpawner owner;
            public SpawnTrack track;
            public float dist;
            public Vector3 offset;
            public float extrusion;
            public Angle angleOffset;
            public float scaleMultiplier;
            public float visualScaleMultiplier;
            public Vector4 tween;
            public int flipSign = 1;

            private enum State {
                Open, Close
            }

            Ribbon ribbon {
                get { return owner.ribbon; }
            }

            SpawnerSprite m_spriteData;
            public SpawnerSprite spriteData {
                get { return m_spriteData; }
                set {
                    m_spriteData = value;
                    // ai must already exist, which onCreate guarantees, before a sprite is
                    // assigned.
                    ai.renderer.sprite = value.sprite;
                    if (owner && owner.waterfall) ai.renderer.color = owner.waterfall.mainColor.winter;
                }
            }

            GameObject gameObject;
            public Transform transform;
            public WaterfallSpawnAI ai;
            State state;
            bool pendingInit;

            public void onCreate() {
                ai = owner.getSpawnGO();
                gameObject = ai.gameObject;
                transform = ai.transform;
            }

            public void onDestroy() {
                destroy(ref gameObject);
                transform = null;
                ai = null;
            }

            public void onAcquire() {
                gameObject.SetActive(true);
                
                ai.iRenderObject.sortingTransform = owner.transform;

                // The state is set instantly on the next update, so a reused spawn jumps to the
                // idle pose without playing a transition.
                pendingInit = true;
            }

            public void onRelease() {
                // The GameObject may already have been destroyed during teardown.
                if (!gameObject) return;
                gameObject.SetActive(false);
            }

            public void update(float _dt, bool _updateTransform) {
                if (_updateTransform) updateTransform();
                if (pendingInit) {
                    pendingInit = false;
                    initState();
                } else {
                    updateState();
                }
            }

            internal void updateTransform() { 
                Vector3 localPosition, localScale;
                Quaternion localRotation;
                getLocalTransform(out localPosition, out localRotation, out localScale);

                transform.localPosition = localPosition;
                transform.localRotation = localRotation;
                transform.localScale = localScale;
            }

            public void getLocalTransform(
                out Vector3 _pos, out Quaternion _rotation, out Vector3 _scale) {

                // The ribbon data can only be retrieved in local space from the Ribbon class.
                Vector3 outRight, outUp, outDir;
                float outScale;
                ribbon.getTransformAtDistance(dist, out _pos, out outRight, out outUp, out outDir, out outScale);

                // Add the per-instance offset to the position
                _pos += ((outUp * extrusion * outScale) + offset);

                // Apply tween
                var tweenA = (Vector2)tween;
                // tween.xy is the amplitude, z the frequency and w a bias added to the sine.
                // Example: (0, 0.1, 2, 0) bobs 0.1 along y with sin(2t).
                var tweenF = tween.z;
                var tweenM = tween.w;
                var t = Time.time;
                var sinF = Mathf.Sin(t * tweenF) + tweenM;
                _pos += (Vector3)(sinF * tweenA);

                // The rotation depends on the waterfall direction, flip the outDir
                if (!owner.spawnFromBase) outDir = -outDir;

                // The rotation is computed so the quads are rotated in the direction
                // of the normal of the bottom curtain, and rotated along their own axis
                _rotation = Quaternion.AngleAxis(angleOffset.deg, outDir) * Quaternion.LookRotation(outDir, outUp);

                // The aspect is applied in local space because that way the spawn can be culled
                // efficiently.
                _scale = new Vector3(outScale * flipSign, outScale, outScale) * visualScaleMultiplier;
                // The scaled and rotated sprite pivot is removed, so the sprite is placed by its
                // pivot offset rather than its centre.
                _pos -= (_rotation * _scale.mult((Vector3)spriteData.pivotOffset * track.pivotOffsetMultiplier));
            }

            public void getWorldTransform(out Vector3 _pos, out Quaternion _rotation, out Vector3 _scale) {
                getLocalTransform(out _pos, out _rotation, out _scale);

                var t = ribbon.transform;
                _pos = t.TransformPoint(_pos);
                _rotation = t.transformRotation(_rotation);
                _scale = t.transformScale(_scale);
            }

            public Vector3 getLocalPosition() {
                Vector3 pos, scale;
                Quaternion rotation;
                getLocalTransform(out pos, out rotation, out scale);
                return pos;
            }

            void initState() {
                bool shouldClose = this.shouldClose();
                changeState(shouldClose ? State.Close : State.Open, _instant: true);
            }

            void updateState() {
                switch (state) {
                    case State.Open:
                        if (shouldClose()) changeState(State.Close);
                        break;
                    case State.Close:
                        if (shouldOpen()) changeState(State.Open);
                        break;
                }
            }

            /// <summary>
            /// The comparisons are strict: a spawn exactly at openDist neither opens nor closes and
            /// keeps its state. Example: spawnFromBase false with cursor 0.3 gives openDist 0.7 of
            /// the length, and spawns before it close.
            /// </summary>
            bool shouldClose() {
                if (!owner.spawnFromBase) {
                    return owner.openDist > dist;
                } else {
                    return owner.openDist < dist;
                }
            }

            bool shouldOpen() {
                if (!owner.spawnFromBase) {
                    return owner.openDist < dist;
                } else {
                    return owner.openDist > dist;
                }
            }

            void changeState(State _state, bool _instant = false) {
                this.state = _state;
                ai.setAnimState(_state == State.Open, _instant);
            }
        }
    }

}
