/*
 * Describes how a ribbon's texture is split into base, tile and tip UV rectangles, with the length
 * each part covers and a U ratio. A static constructor builds five presets in an array that get
 * indexes by the RibbonTextureType's integer value. Because this is a struct, every get returns a
 * copy that callers and the helpers below can change without touching the table. Other overloads
 * scale lengths, apply the FlipX and FlipY flags, or derive quarter- and half-height variants for
 * telescopic ribbon parts from the TileTip and Stretched presets.
 */
using System;
using UnityEngine;

namespace Swing.Geometry
{
    public struct RibbonTextureInfo
    {
        public RibbonTextureType type;

        public RectExt baseRect;
        public RectExt tipRect;
        public RectExt tileRect;

        public float baseLength;
        public float tipLength;
        public float tileLength;

        public float uRatio;

        #region Static fields

        private static readonly RibbonTextureInfo[] infoPerType;

        #endregion

        #region Constructors

        static RibbonTextureInfo()
        {
            // Base takes the lower-left quarter of the texture, tip the lower-right quarter, and
            // tile the whole upper half; lengths 0.25 + 0.5 + 0.25 add up to 1.
            RibbonTextureInfo baseTileTip = new RibbonTextureInfo
            {
                type = RibbonTextureType.BaseTileTip,
                baseRect = uvRect(0, 0.5f, 0f, 0.5f),
                tipRect = uvRect(0.5f, 1, 0, 0.5f),
                tileRect = uvRect(0, 1, 0.5f, 1),

                baseLength = 0.25f,
                tipLength = 0.25f,
                tileLength = 0.5f,
                uRatio = 1
            };
            // Base uses the full lower half, inset to u 0.01 to 0.99, and there is no tip region.
            RibbonTextureInfo baseTile = new RibbonTextureInfo
            {
                type = RibbonTextureType.BaseTile,
                baseRect = uvRect(0.01f, 0.99f, 0f, 0.5f),
                tipRect = default,
                tileRect = uvRect(0, 1, 0.5f, 1),

                baseLength = 0.5f,
                tipLength = 0f,
                tileLength = 0.5f,
                uRatio = 1
            };
            RibbonTextureInfo tileTip = new RibbonTextureInfo
            {
                type = RibbonTextureType.TileTip,
                baseRect = default,
                tipRect = uvRect(0.01f, 0.99f, 0f, 0.5f),
                tileRect = uvRect(0, 1, 0.5f, 1),

                baseLength = 0f,
                tipLength = 0.5f,
                tileLength = 0.5f,
                uRatio = 1
            };
            // Tile covers the whole texture at length 1.
            RibbonTextureInfo tileOnly = new RibbonTextureInfo
            {
                type = RibbonTextureType.TileOnly,
                baseRect = default,
                tipRect = default,
                tileRect = uvRect(0, 1, 0, 1),

                baseLength = 0,
                tipLength = 0f,
                tileLength = 1f,
                uRatio = 1
            };
            // Same rects as tileOnly, but every length is zero.
            RibbonTextureInfo stretched = new RibbonTextureInfo
            {
                type = RibbonTextureType.Stretched,
                baseRect = tileOnly.baseRect,
                tipRect = tileOnly.tipRect,
                tileRect = tileOnly.tileRect,

                baseLength = 0,
                tipLength = 0,
                tileLength = 0f,
                uRatio = 1
            };

            // The order must follow the enum's integer values, since get indexes this array
            // directly.
            infoPerType = new[] { baseTileTip, baseTile, tileTip, tileOnly, stretched };
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Changes lengths and type only. Rects stay as they were, except Stretched over a
        /// BaseTileTip, which narrows tile to the lower half. None leaves the struct untouched, and
        /// any other type only replaces type.
        /// </summary>
        public void overrideType(RibbonTextureType _overrideType)
        {
            if (_overrideType == RibbonTextureType.None)
                return;

            switch (_overrideType)
            {
                case RibbonTextureType.BaseTile:
                    tipLength = 0;
                    break;
                case RibbonTextureType.TileTip:
                    baseLength = 0;
                    break;
                case RibbonTextureType.TileOnly:
                    baseLength = 0;
                    tipLength = 0;
                    break;
                case RibbonTextureType.Stretched:
                    if (type == RibbonTextureType.BaseTileTip)
                        tileRect = uvRect(0, 1, 0, 0.5f);
                    break;
            }

            type = _overrideType;
        }

        public static RibbonTextureInfo get(RibbonTextureType _type)
        {
            return infoPerType[(int)_type];
        }

        /// <summary>
        /// Example: BaseTileTip with multiplier 2 gives lengths 0.5, 1 and 0.5, and uRatio 1 / (2 *
        /// 0.5) = 1.
        /// </summary>
        public static RibbonTextureInfo get(RibbonTextureType _type, float _lengthMultiplier)
        {
            RibbonTextureInfo info = infoPerType[(int)_type];
            info.multiply(_lengthMultiplier);
            return info;
        }

        private void multiply(float _lengthMultiplier)
        {
            baseLength *= _lengthMultiplier;
            tileLength *= _lengthMultiplier;
            tipLength *= _lengthMultiplier;
            // TileOnly gets 1/m and every other type gets 2/m, so m = 2 gives 0.5 and 1
            // respectively. A zero multiplier makes the ratio infinite.
            uRatio = type == RibbonTextureType.TileOnly ? 1f / _lengthMultiplier : 1f / (_lengthMultiplier * 0.5f);
        }

        /// <summary>
        /// Telescopic types are built per part; every other type comes straight from the table and
        /// ignores the part. Flip flags are then applied to all three rects, whatever the type.
        /// </summary>
        public static RibbonTextureInfo get(RibbonTextureType _type, RibbonTexturePart _telescopicPart,
            RibbonTexturePartFlags _flags)
        {
            RibbonTextureInfo info;

            switch (_type)
            {
                case RibbonTextureType.TelescopicBaseTileTip:
                    info = getTelescopicBaseTileTip(_telescopicPart, _flags, false);
                    break;
                case RibbonTextureType.TelescopicBaseTileTipStretched:
                    info = getTelescopicBaseTileTip(_telescopicPart, _flags, true);
                    break;
                case RibbonTextureType.TelescopicTileTip:
                    info = getTelescopicTileTip(_telescopicPart);
                    break;
                default:
                    info = infoPerType[(int)_type];
                    break;

            }

            if ((_flags & RibbonTexturePartFlags.FlipX) == RibbonTexturePartFlags.FlipX)
            {
                info.baseRect.flipX();
                info.tileRect.flipX();
                info.tipRect.flipX();
            }

            if ((_flags & RibbonTexturePartFlags.FlipY) == RibbonTexturePartFlags.FlipY)
            {
                info.baseRect.flipY();
                info.tileRect.flipY();
                info.tipRect.flipY();
            }

            return info;
        }

        public static RibbonTextureInfo get(RibbonTextureType _type, RibbonTexturePart _telescopicPart,
            RibbonTexturePartFlags _flags,
            float _lengthMultiplier)
        {
            // multiply reads the returned info's own type. For telescopic types that is the preset
            // they were built from, Stretched or TileTip, not the telescopic type.
            RibbonTextureInfo info = get(_type, _telescopicPart, _flags);
            info.multiply(_lengthMultiplier);
            return info;
        }

        private static RibbonTextureInfo getTelescopicBaseTileTip(RibbonTexturePart _part,
            RibbonTexturePartFlags _flags,
            bool _stretched)
        {
            // Inverse swaps the Base and Tip parts; Tile is not affected.
            if ((_flags & RibbonTexturePartFlags.Inverse) == RibbonTexturePartFlags.Inverse)
            {
                switch (_part)
                {
                    case RibbonTexturePart.Base:
                        _part = RibbonTexturePart.Tip;
                        break;
                    case RibbonTexturePart.Tip:
                        _part = RibbonTexturePart.Base;
                        break;
                }
            }

            switch (_part)
            {
                case RibbonTexturePart.Base:
                    {
                        // Starting from Stretched's full-height tile rect, this keeps a
                        // quarter-height band at y 0.25.
                        RibbonTextureInfo info = get(RibbonTextureType.Stretched);
                        info.tileRect.height *= 0.25f;
                        info.tileRect.y = 0.25f;
                        return info;
                    }
                case RibbonTexturePart.Tile:
                    return getTileTipTopHalf();
                case RibbonTexturePart.Tip:
                    // Stretched tips use the quarter band at y 0. Otherwise TileTip heights are
                    // halved, so the tile becomes 0.25 high at y 0.75 and the tip 0.25 high at its
                    // original y of 0.
                    if (_stretched)
                    {
                        RibbonTextureInfo info = get(RibbonTextureType.Stretched);
                        info.tileRect.height *= 0.25f;
                        info.tileRect.y = 0f;
                        return info;
                    }
                    else
                    {
                        RibbonTextureInfo info = get(RibbonTextureType.TileTip);
                        info.baseRect.height *= 0.5f;
                        info.tileRect.height *= 0.5f;
                        info.tipRect.height *= 0.5f;
                        info.tileRect.y = 0.75f;
                        return info;
                    }
                default:
                    throw new ArgumentOutOfRangeException($"_part : {_part}");
            }
        }

        /// <summary>
        /// Unlike the BaseTileTip variant, no flags are read here, so Inverse has no effect; Base
        /// and Tile share the same rects.
        /// </summary>
        private static RibbonTextureInfo getTelescopicTileTip(RibbonTexturePart _part)
        {
            switch (_part)
            {
                case RibbonTexturePart.Base:
                case RibbonTexturePart.Tile:
                    return getTileTipTopHalf();
                case RibbonTexturePart.Tip:
                    {
                        RibbonTextureInfo info = get(RibbonTextureType.TileTip);
                        info.baseRect.height *= 0.5f;
                        info.tileRect.height *= 0.5f;
                        info.tipRect.height *= 0.5f;
                        // Tile moves to y 0.25, just above the halved tip that starts at y 0.
                        info.tileRect.y = 0.25f;
                        return info;
                    }
                default:
                    throw new ArgumentOutOfRangeException($"_part : {_part}");
            }
        }

        /// <summary>
        /// Halves TileTip's tile and tip to 0.25 high and stacks them in the upper half: tip at y
        /// 0.5, tile at y 0.75.
        /// </summary>
        private static RibbonTextureInfo getTileTipTopHalf()
        {
            RibbonTextureInfo info = get(RibbonTextureType.TileTip);
            info.tileRect.height *= 0.5f;
            info.tipRect.height *= 0.5f;
            info.tileRect.y = 0.75f;
            info.tipRect.y = 0.5f;
            return info;
        }

        private static RectExt uvRect(float _uMin, float _uMax, float _vMin, float _vMax)
        {
            return RectExt.MinMaxUV(_uMin, _uMax, _vMin, _vMax);
        }

        #endregion
    }
}
