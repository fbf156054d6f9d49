/*
 * Sets the positions and tangents of spline nodes from end points and directions. Index helpers
 * keep an edge index, and optionally a position along that edge, valid after nodes are added or
 * removed. Edge i appears to span node i to node i + 1, with t from 0 to 1.
 */
using UnityEngine;

namespace Swing.Geometry {
    public static class SplineUtility {
        /// <summary>
        /// Uses one direction for both ends: the start tangent is dir and the end tangent is its
        /// negation, both unscaled.
        /// </summary>
        public static void autoSetup(SplineNode _n0, SplineNode _n1, Vector3 _p0, Vector3 _p1, Vector3 _dir) {
            _n0.pos = _p0;
            _n0.tan = _dir;
            _n1.pos = _p1;
            _n1.tan = -_dir;
        }

        /// <summary>
        /// Both tangents are scaled by the end-point distance times tension. For ends 10 apart with
        /// tension 0.5, each tangent is its direction times 5. The end tangent is not negated here.
        /// </summary>
        public static void autoSetup(SplineNode _n0, SplineNode _n1, Vector3 _p0, Vector3 _p1, Vector3 _dir0, Vector3 _dir1, float _tension = 0.5f) {
            var dist = Vector3.Distance(_p0, _p1) * _tension;
            _n0.pos = _p0;
            _n0.tan = _dir0 * dist;
            _n1.pos = _p1;
            _n1.tan = _dir1 * dist;
        }

        /// <summary>
        /// The start tangent gets an absolute length, _tension0len, while the end tangent scales
        /// with the end-point distance: a distance of 8 with _tension1lerp 0.25 gives dir1 times 2.
        /// </summary>
        public static void autoSetup(SplineNode _n0, SplineNode _n1, Vector3 _p0, Vector3 _p1, Vector3 _dir0, Vector3 _dir1, float _tension0len, float _tension1lerp) {
            var dist = Vector3.Distance(_p0, _p1);
            _n0.pos = _p0;
            _n0.tan = _dir0 * _tension0len;
            _n1.pos = _p1;
            _n1.tan = _dir1 * dist * _tension1lerp;
        }

        /// <summary>
        /// Angles become directions, then the distance-scaled overload above runs.
        /// </summary>
        public static void autoSetup(SplineNode _n0, SplineNode _n1, Vector3 _p0, Vector3 _p1, Angle _angle0, Angle _angle1, float _tension = 0.5f) {
            autoSetup(_n0, _n1, _p0, _p1, _angle0.toDirection(), _angle1.toDirection(), _tension);
        }

        /// <summary>
        /// Splits the span at the midpoint with _n1 shared. Both halves have equal length, so the
        /// second call gives _n1 the same position and tangent as the first.
        /// </summary>
        public static void autoSetup(SplineNode _n0, SplineNode _n1, SplineNode _n2, Vector3 _p0, Vector3 _p1, Vector3 _dir0, Vector3 _dir1, Vector3 _dirMid, float _tension = 0.5f) {
            var mid = (_p0 + _p1) * 0.5f;
            autoSetup(_n0, _n1, _p0, mid, _dir0, _dirMid, _tension);
            autoSetup(_n1, _n2, mid, _p1, _dirMid, _dir1, _tension);
        }

        /// <summary>
        /// A node added at or before the edge index pushes the edge up by one. Adding at 2 with
        /// edge 2 gives 3 and true, while adding at 3 leaves edge 2 and returns false.
        /// </summary>
        public static bool recomputeIndexAfterAddNode(int _addedIndex, ref int _edgeIndex) {
            if (_addedIndex > _edgeIndex) {
                return false;
            }
            _edgeIndex++;
            return true;
        }
        
        public static bool recomputeIndexAfterAddNode(int _addedIndex, float _addedT, ref int _edgeIndex, ref float _edgeT) {
            // A node inserted at index k splits edge k - 1.
            var added = _addedIndex - 1;
            if (added > _edgeIndex) {
                // Don't affect order before added node.
                return false;
            }
            // Example with edge 2 and edgeT 0.6, splitting edge 2. If addedT is 0.8, the point
            // stays on edge 2 with t 0.6 / 0.8 = 0.75. If addedT is 0.4, it moves to edge 3 with t
            // (0.6 - 0.4) / 0.6 ≈ 0.33. An equal t takes the second path and lands at 0.
            if (added == _edgeIndex) {
                if (_addedT > _edgeT) {
                    // Position before added node on old edge, remap range to include added node t == 1.
                    _edgeT = Math2d.inverseLerp(0, _addedT, _edgeT);
                    return true;
                }
                // Position is after added node on old edge
                // Remap range to include nodes t == 0, t == 1, shift edge after added node.
                _edgeT = Math2d.inverseLerp(_addedT, 1f, _edgeT);
                _edgeIndex++;
                return true;
            }
            // Position of node is after added node, shift edge after added node.
            _edgeIndex++;
            return true;
        }

        /// <summary>
        /// Each removed index is lowered by the count of earlier entries, which fits indices given
        /// in ascending order. With [1, 3] and edge 4, index 1 gives 3, then 3 - 1 = 2 ≤ 3 gives 2.
        /// </summary>
        public static bool recomputeIndexAfterRemoveNodes(int[] _removedIndices, ref int _edgeIndex) {
            var changed = false;
            for (int i = 0; i < _removedIndices.Length; i++) {
                var edgeIndexAdjusted = _removedIndices[i] - i;
                if (edgeIndexAdjusted <= _edgeIndex) {
                    _edgeIndex--;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Applies the add-node remap to a bone's edge index and edgeT in place.
        /// </summary>
        public static bool recomputeIndexAfterAddNode(int _addedIndex, float _addedT, ref SplineBone _bone) {
            return recomputeIndexAfterAddNode(_addedIndex, _addedT, ref _bone.edgeIndex, ref _bone.edgeT);
        }

        /// <summary>
        /// Only the bone's edge index changes. Its edgeT is kept as it is.
        /// </summary>
        public static bool recomputeIndexAfterRemoveNodes(int[] _removedIndices, ref SplineBone _bone) {
            return recomputeIndexAfterRemoveNodes(_removedIndices, ref _bone.edgeIndex);
        }
    }
}
