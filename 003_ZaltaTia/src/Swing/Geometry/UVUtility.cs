/*
 * Works out UV widths for tiled textures, optionally snapping them to whole fractions of a tile,
 * and places the UV range before or after zero.
 */
using UnityEngine;

namespace Swing.Geometry {
    public static class UVUtility {
        /// <summary>
        /// Counts _tileSnap steps per unit. A length of 1.3 with snap 4 gives 5.2 steps before
        /// roundOrOne, and the result is that count divided by 4. A snap of zero or less returns
        /// the length unchanged.
        /// </summary>
        public static float snapUV(float _uvLength, int _tileSnap) {
            if (_tileSnap <= 0) {
                return _uvLength;
            }
            return ((float) Math2d.roundOrOne(_uvLength * _tileSnap)) / ((float) _tileSnap);
        }

        /// <summary>
        /// Attaching to the tip places the range at [-width, 0] instead of [0, width]. Other Rect
        /// fields are kept.
        /// </summary>
        public static Rect setupTiling(Rect _uvRect, float _uvWidth, bool _attachToTip) {
            if (_attachToTip) {
                _uvRect.xMin = - _uvWidth;
                _uvRect.xMax = 0;
            } else {
                _uvRect.xMin = 0;
                _uvRect.xMax = _uvWidth;
            }
            return _uvRect;
        }
        
        public static Rect setupTiling(Rect _uvRect, float _uvWidth, int _tileSnap, bool _attachToTip) {
            return setupTiling(_uvRect, snapUV(_uvWidth, _tileSnap), _attachToTip);
        }
    }
}
