/*
 * Turns a Ribbon into up to three mesh segments (base, repeated tile and tip), each reading its
 * own UV region, with lengths given as multiples of width. initSegments lays out only the grown
 * part, totalLength times lengthCursor, and clips base or tip UVs when too little length is grown
 * or remains. attachToTip decides whether the tip shows from the start and the base appears last,
 * or the reverse.
 */
using UnityEngine;
using ZaltaTia;

namespace Swing.Geometry
{
    public abstract class LianaRibbonRenderer : BaseRibbonRenderer
    {
        [System.Flags]
        public enum Type
        {
            BaseTile = 1 << 0,
            TileOnly = 1 << 1,
            TileTip = 1 << 2,
            BaseTileTip = BaseTile | TileOnly | TileTip,
        }

        public Type type = Type.BaseTileTip;
        public float width = 1;
        [ValidatorRange(0.001f, float.PositiveInfinity)]
        public float tessellationLength = 1;
        [ValidatorRange(1, 32)]
        public int tessellationY = 2;
        [ValidatorRange(0f, float.PositiveInfinity)]
        public float baseLength = 1;
        [ValidatorRange(0f, float.PositiveInfinity)]
        public float tileLength = 2;
        [ValidatorRange(0f, float.PositiveInfinity)]
        public float tipLength = 1;
        [ValidatorRange(0, 8)]
        public int tileSnap = 0;

        public bool attachToTip = true;

        public RibbonExtrusionProfile extrusionProfile;

        private readonly RibbonMeshParams meshParams = new RibbonMeshParams();

        public MeshFilter meshFilter { get { return this.meshFilters[0]; } }
        public MeshRenderer meshRenderer { get { return this.meshRenderers[0]; } }

        /// <summary>
        /// Copies only width and the three length factors; type, tessellation, tileSnap,
        /// attachToTip and extrusionProfile stay unchanged.
        /// </summary>
        public void copyPropertyFrom(LianaRibbonRenderer _other) {
            this.width = _other.width;
            this.tileLength = _other.tileLength;
            this.baseLength = _other.baseLength;
            this.tipLength = _other.tipLength;
        }

        #region IMPLEMENTATION

        private void initParams() {

            RibbonMeshParams p = this.meshParams;

            p.extrusionWidth = this.width;
            p.extrusionProfile = this.extrusionProfile;
            p.normalsMode = this.generateNormalsMode;
            p.tessellationLength = this.tessellationLength;
            p.tessellationY = this.tessellationY;
            p.attachToTip = this.attachToTip;
            p.tileSnap = this.tileSnap;

        }

        protected override void initSegments(RibbonMesh[] _segmentsArray) {

            this.initParams();

            // Only the first RibbonMesh in the array receives segments.
            RibbonMesh segments = _segmentsArray[0];

            float baseLength = this.hasBaseSegment ? (this.baseLength * this.width) : 0;
            float tileLength = this.tileLength * this.width;
            float tipLength = this.hasTipSegment ? (this.tipLength * this.width) : 0;

            RectExt baseUvRect = RectExt.MinMaxUV(0, .5f, 0, .5f);
            RectExt tileUvRect = RectExt.MinMaxUV(0, 1f, .5f, 1);
            RectExt tipUvRect = RectExt.MinMaxUV(.5f, 1, 0, .5f);

            // The tile count is computed for the fully grown ribbon and snapped with tileSnap;
            // partial lengths later take a proportional share, which keeps tile density constant.
            float tilesTotalLength = this.ribbon.totalLength - baseLength - tipLength;
            float avgTileCount = tilesTotalLength / tileLength;
            avgTileCount = UVUtility.snapUV(avgTileCount, this.tileSnap);

            float remaining = this.ribbon.totalLength * (1 - this.ribbon.lengthCursor);
            float advanced = this.ribbon.totalLength * this.ribbon.lengthCursor;

            // Example with width 1, totalLength 10, base 1, tip 1: at cursor 0.4 the base is
            // dropped and tiles span 4 - 0 - 1 = 3. At cursor 0.95, remaining 0.5 < 1, so
            // baseLength becomes 0.5, the base UV xMin moves by half its width, and tiles span 8.
            // Without attachToTip the roles swap: the base grows first and the tip appears only in
            // the last tipLength.
            if (this.attachToTip) {

                // Tip clipping
                if (advanced < tipLength) {
                    // Only the end portion of the tip texture shows: advanced 0.25 of a tip of 1
                    // moves xMin by 0.75 of the width.
                    tipUvRect.xMin += tipUvRect.width * (1 - advanced / tipLength);
                    tipLength = advanced;
                    baseLength = 0;
                }
                // Base clipping
                else if (remaining < baseLength) {
                    baseUvRect.xMin += baseUvRect.width * (remaining / baseLength);
                    baseLength -= remaining;
                } else {
                    baseLength = 0;
                }

            } else {

                // Base clipping
                if (advanced < baseLength) {
                    // The base's UV width shrinks to advanced/baseLength of itself, which shows
                    // its start portion.
                    baseUvRect.width *= advanced / baseLength;
                    baseLength = advanced;
                    tipLength = 0;
                }
                // Tip clipping
                else if (remaining < tipLength) {
                    tipUvRect.width *= (1 - remaining / tipLength);
                    tipLength -= remaining;
                } else {
                    tipLength = 0;
                }

            }

            // The parts always add up to advanced. tilesCount scales the snapped full count by the
            // visible tile share: 4 tiles over 8 units gives 3 tiles over 6 units.
            float tilesLength = advanced - baseLength - tipLength;
            float tilesCount = avgTileCount * tilesLength / tilesTotalLength;

            if (baseLength > 0 && this.hasBaseSegment) {
                this.addSegment(segments, 0, baseLength, baseUvRect);
            }

            if (tilesLength > 0) {
                this.addSegment(segments, baseLength, tilesLength, (RectExt)UVUtility.setupTiling((Rect)tileUvRect, tilesCount, this.attachToTip));
            }

            if (tipLength > 0 && this.hasTipSegment) {
                this.addSegment(segments, baseLength + tilesLength, tipLength, tipUvRect);
            }
        }

        /// <summary>
        /// Each segment spans start to start + length along the ribbon and carries this renderer's
        /// meshParams; RibbonMesh.add discards it if it yields no vertices.
        /// </summary>
        private void addSegment(RibbonMesh meshSegments, float start, float length, RectExt uvRect) {

            RibbonMeshSegment seg = RibbonMeshSegment.getDefault();
            seg.startDist = start;
            seg.endDist = start + length;
            seg.uv = RibbonUV.fromRect(uvRect, seg.startDist, seg.endDist);
            seg.data = this.meshParams;
            meshSegments.add(ref seg);

        }

        /// <summary>
        /// Compared by equality, not by flag bits: BaseTile and BaseTileTip give a base, TileTip
        /// and BaseTileTip give a tip, and TileOnly gives neither.
        /// </summary>
        bool hasBaseSegment { get { return this.type == Type.BaseTile || this.type == Type.BaseTileTip; } }
        bool hasTipSegment { get { return this.type == Type.TileTip || this.type == Type.BaseTileTip; } }

        #endregion //IMPLEMENTATION

    }
}
