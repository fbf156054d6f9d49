/*
 * Turns a span of a ribbon into textured mesh segments in two stages. computeInitialSegments
 * converts startDist/endDist to scaled distance and splits that span into base, tile and tip
 * pieces by texture layout, storing them in unscaled distance. computeCurrentSegments maps those
 * pieces onto the visible range, either shifting them to end at its end (attachToTip) or cutting
 * them there. addCurrent then splits each piece into fade-in, full and fade-out parts and sets
 * their alpha before adding them to the RibbonMesh. data must be set first, and
 * computeInitialSegments must run before computeCurrentSegments because it sets the ribbon used
 * for distance conversion.
 */
namespace Swing.Geometry {
    using UnityEngine;
    using System;
    using System.Collections.Generic;

    public class RibbonMeshStrip
    {
        /// <summary>
        /// Layout settings read throughout: snapUV, tileWidthRatio, attachToTip and the fade
        /// lengths; it is also copied into every segment created.
        /// </summary>
        public RibbonMeshParams data;

        /// <summary>
        /// Strip extent in unscaled ribbon distance. endDist is also the reference for the tip
        /// shift in computeCurrentSegments.
        /// </summary>
        public float startDist;
        public float endDist;

        /// <summary>
        /// Set by computeInitialSegments and used by addInit to convert segment bounds back to
        /// unscaled distance.
        /// </summary>
        private Ribbon ribbon;

        public readonly List<RibbonMeshSegment> initialSegments = new List<RibbonMeshSegment>();
        /// <summary>
        /// Target mesh of the latest computeCurrentSegments call; addInternal appends to it.
        /// </summary>
        private RibbonMesh currentSegments;
        /// <summary>
        /// Below 1 only when the visible range is shorter than fade-in plus fade-out, so the peak
        /// alpha drops with the range.
        /// </summary>
        private float alphaMultiplier = 1;

        /// <summary>
        /// Distance bounds of the fade ramps for the current visible range, set by resetFade before
        /// any segment is added.
        /// </summary>
        private float fadeInMin;
        private float fadeInMax;
        private float fadeOutMin;
        private float fadeOutMax;

        public void computeInitialSegments(Ribbon _ribbon, RibbonTextureInfo uv) {
            ribbon = _ribbon;

            initialSegments.Clear();

            // Work in scaled distance so the base, tip and tile lengths from the texture info
            // compare directly; c is the scaled span length.
            float a = ribbon.unscaledDistToScaled(startDist);
            float b = ribbon.unscaledDistToScaled(endDist);
            float c = b - a;

            // too small to have anything
            if (c < 0.001f) {
                return;
            }

            var uMultiplier = uv.uRatio;

            switch (uv.type) {
                case RibbonTextureType.BaseTileTip:
                case RibbonTextureType.BaseTile:
                case RibbonTextureType.TileTip: {
                        // aBase is where the base piece ends and bTip where the tip piece begins;
                        // cTile is the length left between them for tiling.
                        var aBase = a + uv.baseLength;
                        var bTip = b - uv.tipLength;
                        var cTile = bTip - aBase;
                        // there is enough space for at least one full tile
                        if (cTile > 0) {
                            // cTile / tileLength is how many tiles fit; snapUV turns it into a
                            // tile count, and dTileEnd is that count in distance. If snapUV gave 3
                            // where 2.8 tiles fit, _uTile would be uRatio * 3/2.8, stretching u so
                            // whole tiles fill the middle piece.
                            var dTileEnd = data.snapUV(cTile / uv.tileLength) * uv.tileLength;
                            // 2 parts
                            if (dTileEnd > .001f) {
                                float _uTile = (dTileEnd / cTile) * uMultiplier;
                                switch (uv.type) {
                                    case RibbonTextureType.BaseTileTip: {
                                            addInit(a, aBase, uv.baseRect);
                                            addInit(aBase, bTip, uv.tileRect, _uTile, data.tileWidthRatio);
                                            addInit(bTip, b, uv.tipRect);
                                            break;
                                        }
                                    case RibbonTextureType.BaseTile: {
                                            addInit(a, aBase, uv.baseRect);
                                            addInit(aBase, bTip, uv.tileRect, _uTile, data.tileWidthRatio);
                                            break;
                                        }
                                    case RibbonTextureType.TileTip: {
                                            addInit(aBase, bTip, uv.tileRect, _uTile, data.tileWidthRatio);
                                            addInit(bTip, b, uv.tipRect);
                                            break;
                                        }
                                }
                            }
                            // 1 part
                            else {
                                // The snapped tile part is negligible, so the middle is dropped.
                                // Base and tip share the span at its midpoint, or the single end
                                // piece covers all of it.
                                switch (uv.type) {
                                    case RibbonTextureType.BaseTileTip: {
                                            var cMid = (a + b) * .5f;
                                            addInit(a, cMid, uv.baseRect);
                                            addInit(cMid, b, uv.tipRect);
                                            break;
                                        }
                                    case RibbonTextureType.BaseTile: {
                                            addInit(a, b, uv.baseRect);
                                            break;
                                        }
                                    case RibbonTextureType.TileTip: {
                                            addInit(a, b, uv.tipRect);
                                            break;
                                        }
                                }
                            }
                        }
                        // no enough space for one tile
                        else {
                            // The base and tip lengths together exceed the span. The two-part
                            // types fill it with one end piece scaled by uRatio.
                            switch (uv.type) {
                                case RibbonTextureType.BaseTile:
                                    addInit(a, b, uv.baseRect, uMultiplier);
                                    break;
                                case RibbonTextureType.TileTip:
                                    addInit(a, b, uv.tipRect, uMultiplier);
                                    break;
                                // With attachToTip the tip keeps its full length at the end, and
                                // the base takes what is left before bTip, scaled by uRatio. A
                                // span no more than 0.001 longer than the tip gets the tip alone,
                                // and a shorter span gets the tip scaled by uRatio.
                                default: {
                                        // add as many base/tip
                                        if (data.attachToTip) {
                                            // normal
                                            if (c > uv.tipLength) {
                                                // 2
                                                if (c > uv.tipLength + .001f) {
                                                    addInit(a, bTip, uv.baseRect, uMultiplier);
                                                    addInit(bTip, b, uv.tipRect);
                                                }
                                                // 1
                                                else {
                                                    addInit(a, b, uv.tipRect);
                                                }
                                            }
                                            // 1
                                            else {
                                                addInit(a, b, uv.tipRect, uMultiplier);
                                            }
                                        }
                                        // stick to base
                                        else {
                                            // normal
                                            if (c > uv.baseLength) {
                                                // 2
                                                if (c > uv.baseLength + .001f) {
                                                    // Mirror case: the base keeps its full length at the
                                                    // start, and the tip piece after aBase is scaled by
                                                    // uRatio.
                                                    addInit(a, aBase, uv.baseRect);
                                                    addInit(aBase, b, uv.tipRect, uMultiplier);
                                                }
                                                // 1
                                                else {
                                                    addInit(a, b, uv.baseRect);
                                                }
                                            }
                                            // 1
                                            else {
                                                addInit(a, b, uv.baseRect, uMultiplier);
                                            }
                                        }
                                        break;
                                    }
                            }
                        }
                        break;
                    }

                case RibbonTextureType.TileOnly: {
                        var d = c;
                        // This applies the same snapping as the middle piece above, but to the
                        // whole span, with no base or tip.
                        var dTileEnd = data.snapUV(d / uv.tileLength) * uv.tileLength;
                        // stretch our UV a bit to fit the right dist
                        if (dTileEnd > .001f) {
                            addInit(a, b, uv.tileRect, uMultiplier * (dTileEnd / d), data.tileWidthRatio);
                        }
                        // stretch our UV to fit total dist
                        else {
                            // A snapped count near zero leaves the plain uRatio.
                            addInit(a, b, uv.tileRect, uMultiplier, data.tileWidthRatio);
                        }
                        break;
                    }

                case RibbonTextureType.Stretched: {
                        // The tile rect is mapped once across the whole span.
                        addInit(a, b, uv.tileRect);
                        break;
                    }

                default:
                    // Any other texture type is rejected.
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Automatically computes the uv according to the given distance.
        /// </summary>
        private void addInit(float _scaledDist0, float _scaledDist1, RectExt _uvRect) {
            var uv = RibbonUV.fromRect(_uvRect, _scaledDist0, _scaledDist1);
            addInit(_scaledDist0, _scaledDist1, uv);
        }


        private void addInit(float _scaledDist0, float _scaledDist1, RectExt _uvRect, float _uRatio, float _extrusionRatio = 1f) {
            var uv = RibbonUV.fromRatio(_uvRect, _scaledDist0, _scaledDist1, _uRatio, data.attachToTip);
            addInit(_scaledDist0, _scaledDist1, uv, _extrusionRatio);
        }


        private void addInit(float _scaledDist0, float _scaledDist1, RibbonUV _uv, float _extrusionRatio = 1f) {
            // An extrusion ratio below 1 narrows the v range evenly around its centre. A ratio of
            // 0.5 gives lerp points 0.25 and 0.75, keeping the middle half of v0..v1.
            if (_extrusionRatio < .999f) {
                var v0EX = _uv.v0;
                var v1EX = _uv.v1;
                float lerpA = .5f - _extrusionRatio * .5f;
                float lerpB = .5f + _extrusionRatio * .5f;
                _uv.v0 = Math2d.lerp(v0EX, v1EX, lerpA);
                _uv.v1 = Math2d.lerp(v0EX, v1EX, lerpB);
            }

            var sEx = RibbonMeshSegment.getDefault();
            // Segments are stored in unscaled distance, the unit that startDist/endDist and
            // computeCurrentSegments use. uvDistOffset starts at 0 and is only set when
            // tip-attached segments are shifted.
            sEx.startDist = ribbon.scaledDistToUnscaled(_scaledDist0);
            sEx.endDist = ribbon.scaledDistToUnscaled(_scaledDist1);
            sEx.uv = _uv;
            sEx.uvDistOffset = 0;
            sEx.extrusionRatio = _extrusionRatio;
            sEx.data = data;
            initialSegments.Add(sEx);
        }


        /// <summary>
        /// Call after computeInitialSegments whenever the visible range changes; both arguments are
        /// unscaled distances compared directly with the stored segment bounds.
        /// </summary>
        public void computeCurrentSegments(RibbonMesh _segments,
                float _startDistCurrent, float _endDistCurrent) {
            currentSegments = _segments;
            float a = _startDistCurrent;
            float b = _endDistCurrent;
            // Fade bounds must be set before any addCurrent call, which reads them.
            resetFade(a, b);

            if (data.attachToTip) {
                // c is how far the stored strip end lies past the visible end, and every segment
                // is moved back by it: with endDist 10 and b 7, a segment at 8..10 becomes 5..7. d
                // carries the length of a skipped sliver into the next segment's start.
                float c = endDist - b;
                float d = 0;
                for (int i = 0; i < initialSegments.Count; i++) {
                    var s = initialSegments[i];
                    s.endDist = s.endDist - c;
                    // Segments that now end before a, allowing 0.001, are dropped. One ending
                    // within 0.001 of a is not drawn, but its length is kept in d.
                    if (s.endDist < a + .001f) {
                        // if superior or equal to a - .001f, we take this tiny piece
                        if (s.endDist >= a - .001f) {
                            d = s.endDist - (s.startDist - c);
                        }
                        // not compatible, go to the next node
                        else {
                            continue;
                        }
                    }
                    else {
                        // Clamped so a shifted start never goes below the visible start.
                        s.startDist = Mathf.Max(a, s.startDist - c - d);
                        // The shift is stored in uvDistOffset, and d is cleared once it has been
                        // used.
                        s.uvDistOffset = c;
                        d = 0;
                        addCurrent(ref s);
                    }
                }
            }
            // loop regularly
            else {
                // Segments keep their positions and are added in order until one ends at or past b
                // (within 0.001). That segment is cut to end at b and stops the loop, so later
                // segments are never reached.
                for (int i = 0; i < initialSegments.Count; i++) {
                    var s = initialSegments[i];
                    if (s.endDist < b + .001f) {
                        // if superior or equal to b - .001f, we take this tiny piece
                        if (s.endDist >= b - .001f) {
                            s.endDist = b;
                            addCurrent(ref s);
                            break;
                        }
                        // no end
                        else {
                            addCurrent(ref s);
                        }
                    }
                    else {
                        s.endDist = b;
                        addCurrent(ref s);
                        break;
                    }
                }
            }
        }


        private void resetFade(float _startDist, float _endDist) {
            float a = _endDist - _startDist;
            // f scales both fade lengths down when they do not fit. With fade-in 2, fade-out 2 and
            // a range of 3, f is 0.75: fade-in ends 1.5 after the start, fade-out begins 1.5
            // before the end, and the alpha multiplier becomes 0.75.
            float f = data.fadeInLength + data.fadeOutLength > a ? a / (data.fadeInLength + data.fadeOutLength) : 1;
            fadeInMin = _startDist;
            fadeInMax = _startDist + data.fadeInLength * f;
            fadeOutMin = _endDist - data.fadeOutLength * f;
            fadeOutMax = _endDist;
            alphaMultiplier = f;
        }

        /// <summary>
        /// Splits one segment at fadeInMax and fadeOutMin and adds up to three pieces, skipping any
        /// under 0.001 long. With fades over 0..2 and 8..10, a segment 1..9 gives 1..2 with alpha
        /// 0.5 to 1, then 2..8 at 1, then 8..9 from 1 to 0.5.
        /// </summary>
        private void addCurrent(ref RibbonMeshSegment _segment) {
            float a = _segment.startDist;
            float b = _segment.endDist;

            // fadeIn
            if (a < fadeInMax - .001f) {
                _segment.startDist = a;
                _segment.endDist = Mathf.Min(b, fadeInMax);

                // Fade-in alpha rises from 0 at fadeInMin to 1 at fadeInMax.
                float fadeA = Math2d.inverseLerp(fadeInMin, fadeInMax, _segment.startDist);
                float fadeB = Math2d.inverseLerp(fadeInMin, fadeInMax, _segment.endDist);
                addInternal(ref _segment, fadeA, fadeB);

                // everything fadeIn'd
                if (_segment.endDist >= b) {
                    // The piece reached the segment end, so nothing remains for the later parts.
                    return;
                }

                a = _segment.endDist;
            }

            // middle
            if (a < fadeOutMin - .001f) {
                _segment.startDist = a;
                _segment.endDist = Mathf.Min(b, fadeOutMin);
                addInternal(ref _segment, 1, 1);

                a = _segment.endDist;
            }

            // fadeOut
            if (a < b - .001f) {
                _segment.startDist = a;
                _segment.endDist = b;

                // The bounds are reversed so alpha is 1 at fadeOutMin and 0 at fadeOutMax.
                float fadeA = Math2d.inverseLerp(fadeOutMax, fadeOutMin, _segment.startDist);
                float fadeB = Math2d.inverseLerp(fadeOutMax, fadeOutMin, _segment.endDist);
                addInternal(ref _segment, fadeA, fadeB);
            }
        }


        private void addInternal(ref RibbonMeshSegment _segment, float _a0, float _a1) {
            // add the fade multiplier
            _segment.startColor.a = ((float) _a0 * alphaMultiplier).toByte();
            _segment.endColor.a = ((float) _a1 * alphaMultiplier).toByte();

            // add to the current list
            currentSegments.add(ref _segment);
        }
    }
}
