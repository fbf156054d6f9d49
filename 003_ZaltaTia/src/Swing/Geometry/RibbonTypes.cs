using System;
using UnityEngine;

namespace Swing.Geometry
{
    /// <summary>
    /// How a texture is laid along a ribbon. The values index RibbonTextureInfo's table, None
    /// coming last.
    /// </summary>
    public enum RibbonTextureType
    {
        BaseTileTip,
        BaseTile,
        TileTip,
        TileOnly,
        Stretched,
        TelescopicBaseTileTip,
        TelescopicBaseTileTipStretched,
        TelescopicTileTip,
        None
    }

    public enum RibbonTexturePart
    {
        Base,
        Tile,
        Tip
    }

    [Flags]
    public enum RibbonTexturePartFlags
    {
        FlipX = 1,
        FlipY = 2,
        Inverse = 4
    }

    public enum RibbonNormalsMode
    {
        ScaledFromCenter,
        NormalizedAlongTexcoordV,
        NormalizedFrom2dCenterXY_WeightZ
    }

    /// <summary>
    /// What the mesh tangents carry: sway data for the vertex shader.
    /// </summary>
    public enum RibbonTangentsMode
    {
        TweenNormal,
        TweenTangent,
        TweenNode
    }

    /// <summary>
    /// A UV rectangle whose x range may run backwards once flipped.
    /// </summary>
    [Serializable]
    public struct RectExt
    {
        public float xMin;
        public float y;
        public float width;
        public float height;

        public static RectExt MinMaxUV(float _uMin, float _uMax, float _vMin, float _vMax)
        {
            return new RectExt { xMin = _uMin, y = _vMin, width = _uMax - _uMin, height = _vMax - _vMin };
        }

        public float xMax { get { return xMin + width; } }
        public float yMax { get { return y + height; } }

        public void flipX()
        {
            xMin += width;
            width = -width;
        }

        public void flipY()
        {
            y += height;
            height = -height;
        }

        public static explicit operator Rect(RectExt _rect)
        {
            return new Rect(_rect.xMin, _rect.y, _rect.width, _rect.height);
        }

        public static implicit operator RectExt(Rect _rect)
        {
            return new RectExt { xMin = _rect.xMin, y = _rect.yMin, width = _rect.width, height = _rect.height };
        }
    }

    /// <summary>
    /// Maps distances along a ribbon to U, and holds the V range across it.
    /// </summary>
    public struct RibbonUV
    {
        public float u0;
        public float dist0;
        public float uPerDist;
        public float v0;
        public float v1;

        public float height { get { return v1 - v0; } }

        public float getU(float _dist)
        {
            return u0 + (_dist - dist0) * uPerDist;
        }

        /// <summary>
        /// The rectangle's U range stretched over [_dist0, _dist1].
        /// </summary>
        public static RibbonUV fromRect(RectExt _rect, float _dist0, float _dist1)
        {
            float length = _dist1 - _dist0;
            return new RibbonUV
            {
                u0 = _rect.xMin,
                dist0 = _dist0,
                uPerDist = length != 0f ? _rect.width / length : 0f,
                v0 = _rect.y,
                v1 = _rect.yMax
            };
        }

        /// <summary>
        /// The rectangle's width repeated every 1/_uRatio of distance, anchored at the tip end
        /// when _attachToTip.
        /// </summary>
        public static RibbonUV fromRatio(RectExt _rect, float _dist0, float _dist1, float _uRatio, bool _attachToTip)
        {
            float uPerDist = _rect.width * _uRatio;
            return new RibbonUV
            {
                u0 = _attachToTip ? _rect.xMax - (_dist1 - _dist0) * uPerDist : _rect.xMin,
                dist0 = _dist0,
                uPerDist = uPerDist,
                v0 = _rect.y,
                v1 = _rect.yMax
            };
        }
    }

    /// <summary>
    /// Pushes the rows across a ribbon back along its forward axis, by curve(v) * depth.
    /// </summary>
    [Serializable]
    public struct RibbonExtrusionProfile
    {
        public AnimationCurve curve;
        public float depth;

        /// <summary>
        /// One offset per row, _count rows _step apart in V. A ratio below 1 reads only the
        /// middle of the curve.
        /// </summary>
        public static float[] sample(RibbonExtrusionProfile _profile, int _count, float _step, float _ratio)
        {
            var result = new float[_count];
            if (_profile.curve == null || _profile.depth == 0f)
                return result;
            for (int i = 0; i < _count; i++)
                result[i] = _profile.curve.Evaluate(0.5f + (i * _step - 0.5f) * _ratio) * _profile.depth;
            return result;
        }
    }

    /// <summary>
    /// Alpha across a ribbon, by curve(v), when enabled.
    /// </summary>
    [Serializable]
    public struct RibbonAlphaProfile
    {
        public bool enabled;
        public AnimationCurve curve;

        public bool needsColors { get { return enabled && curve != null; } }

        /// <summary>
        /// One alpha factor per row, or null when the profile is off.
        /// </summary>
        public static float[] sample(RibbonAlphaProfile _profile, int _count, float _step, float _ratio)
        {
            if (!_profile.needsColors)
                return null;
            var result = new float[_count];
            for (int i = 0; i < _count; i++)
                result[i] = _profile.curve.Evaluate(0.5f + (i * _step - 0.5f) * _ratio);
            return result;
        }
    }

    /// <summary>
    /// The settings a ribbon mesh is built with.
    /// </summary>
    public class RibbonMeshParams
    {
        public float tessellationLength = 1f;
        public int tessellationY = 1;
        public float extrusionWidth = 1f;
        public float extrusionOffset;
        public RibbonExtrusionProfile extrusionProfile;
        public RibbonAlphaProfile yAlphaProfile;
        public bool use3dNormals;
        public RibbonNormalsMode normalsMode;
        public bool scaleNormals;
        public RibbonTangentsMode tangentsMode;
        public bool scaleTangents;
        public bool attachToTip;
        public float fadeInLength;
        public float fadeOutLength;
        public int tileSnap;
        public float tileWidthRatio = 1f;

        public float snapUV(float _uvLength)
        {
            return UVUtility.snapUV(_uvLength, tileSnap);
        }
    }

    /// <summary>
    /// The sway of a ribbon node. Its curve to the next node gives (up offset, right offset,
    /// speed, phase).
    /// </summary>
    [Serializable]
    public struct RibbonTweenNode
    {
        public Vector2 offset;
        public float speed;
        public float phase;
        [NonSerialized] public Bezier44 bezier;

        /// <summary>
        /// Builds the curve from this node to _next.
        /// </summary>
        public void initBezier(ref RibbonTweenNode _next, float _speed, float _amplitude)
        {
            var a = new Vector4(offset.x * _amplitude, offset.y * _amplitude, speed * _speed, phase);
            var b = new Vector4(_next.offset.x * _amplitude, _next.offset.y * _amplitude, _next.speed * _speed, _next.phase);
            bezier = Bezier44.linear(a, b);
        }
    }
}
