/*
 * Moves a ribbon-shaped eel body along a CinematicPath using a normalized cursor. show moves the
 * cursor to its end value and hide moves it to its start value, either at once or through a
 * coroutine timed by a fixed duration or by a speed. After every cursor change, updateFollowPath
 * lays each ribbon node at a path distance trailing back from the cursor. It then gives the span
 * of path the body covers to the EelVortex components found under the path, so those vortices can
 * open and close. A director can also drive the cursor through directorPathCursor, and editor path
 * updates re-place the body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Swing;
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
using Ribbon = Swing.Geometry.Ribbon;

public abstract class EelPart : BaseMonoBehaviour
    , IEventListener<EditorPathUpdateEvent>
{
    /// <summary>
    /// Selects the path and the current cursor on it, as a fraction of the path length, along with
    /// the direction the body faces.
    /// </summary>
    [Serializable]
    public class FollowPath
    {
        [Range(0.0f, 1.0f)]
        public float cursor = 0.0f;
        public CinematicPath path;
        public bool reverse = false;

        /// <summary>
        /// Keeps the cursor between the start and end values from FollowData, so positions are only
        /// ever taken inside the configured window.
        /// </summary>
        public void clampCursor(FollowData _followData)
        {
            cursor = Mathf.Clamp(cursor, _followData.getCursorStart(this), _followData.getCursorEnd(this));
        }
    }

    /// <summary>
    /// Names the ribbon to deform and how long it is on the path. It also holds the start and end
    /// window, given as fractions or as meters, and the travel timing.
    /// </summary>
    [Serializable]
    public class FollowData
    {
        public Ribbon ribbon;

        public float getCursorStart(FollowPath _followPath) { return getCursor(_followPath, false); }
        public float getCursorEnd(FollowPath _followPath) { return getCursor(_followPath, true); }
        /// <summary>
        /// In distance mode, meters become a fraction of the path length. For example,
        /// cursorEndDist 10 on a 40 m path gives 0.25. Fraction mode, or a path that is missing or
        /// has zero length, uses the serialized 0..1 values.
        /// </summary>
        private float getCursor(FollowPath _followPath, bool _end)
        {
            if (useDistanceCursor
                    && _followPath.path && _followPath.path.ribbon
                    && _followPath.path.ribbon.totalLength > 0.0f)
            {
                float pathLength = _followPath.path.ribbon.totalLength;

                if (!_end)
                {
                    return cursorStartDist/pathLength;
                }
                else
                {
                    return cursorEndDist/pathLength;
                }
            }
            else
            {
                if (!_end)
                {
                    return cursorStart;
                }
                else
                {
                    return cursorEnd;
                }
            }
        }

        /// <summary>
        /// Length of the body on the path, in meters. It is spread evenly across the ribbon's node
        /// gaps.
        /// </summary>
        public float length = 1.0f;
        public bool useDistanceCursor;
        [DependsOnAttribute("useDistanceCursor", DependsOnAttribute.Mode.Visible, true, false)]
        [Range(0.0f, 1.0f), SerializeField] private float cursorStart = 0.0f;
        [SerializeField, DependsOnAttribute("useDistanceCursor", DependsOnAttribute.Mode.Visible, false, false)] private float cursorStartDist = 0.0f;
        [DependsOnAttribute("useDistanceCursor", DependsOnAttribute.Mode.Visible, true, false)]
        [Range(0.0f, 1.0f), SerializeField] private float cursorEnd = 1.0f;
        [SerializeField, DependsOnAttribute("useDistanceCursor", DependsOnAttribute.Mode.Visible, false, false)] private float cursorEndDist = 10.0f;
        /// <summary>
        /// When set and speed is above zero, travel time comes from distance divided by speed.
        /// Otherwise it is the fixed duration.
        /// </summary>
        public bool useSpeed;
        [DependsOnAttribute("useSpeed", DependsOnAttribute.Mode.Visible, false, false)]
        public float speed = 1.0f;
        [DependsOnAttribute("useSpeed", DependsOnAttribute.Mode.Visible, true, false)]
        public float duration = 1.0f;
    }

    //========================================================
    public float directorPathCursor
    {
        get { return m_directorPathCursor; }
        // Maps a 0..1 director value onto the start..end window. For example, start 0.2, end 0.8
        // and a value of 0.25 give a cursor of 0.2 + 0.25 × 0.6 = 0.35.
        set
        {
            m_directorPathCursor = value;
            if (!followPath.cursor.approx(m_directorPathCursor))
            {
                followPath.cursor = Mathf.Lerp(followData.getCursorStart(followPath), followData.getCursorEnd(followPath), Mathf.Clamp01(m_directorPathCursor));
                updateFollowPath();
            }
        }
    }
    private float m_directorPathCursor;
    public FollowPath followPath;
    public FollowData followData;
    private Coroutine moveOnPathCoroutine = null;

    private readonly List<EelVortex> vortexOnPath = new List<EelVortex>();

    /// <summary>
    /// Collects the vortices placed under the path, so each body update can notify them. With no
    /// path the list stays empty.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        if(followPath.path)
        {
            followPath.path.GetComponentsInChildren(vortexOnPath);
        }
    }

    /// <summary>
    /// Returns the seconds the move will take, or 0 when instant or skipped, so sequences can wait
    /// for it.
    /// </summary>
    public float show(bool _instant = false)
    {
        return moveTo(followData.getCursorEnd(followPath), _instant);
    }

    public float hide(bool _instant = false)
    {
        return moveTo(followData.getCursorStart(followPath), _instant);
    }

    /// <summary>
    /// Any running move is stopped first, so two coroutines never fight over the cursor.
    /// </summary>
    private float moveTo(float _targetCursor, bool _instant)
    {
        // NOTE: does not handle coroutines if object inactive (useless for now)
        if (!this.enabled || !this.gameObject.activeInHierarchy)
        {
            return 0.0f;
        }

        stopMoveCoroutine();

        if (_instant)
        {
            followPath.cursor = _targetCursor;
            updateFollowPath();
            return 0.0f;
        }
        else
        {
            // Unity runs the coroutine up to its first yield inside StartCoroutine, so the
            // returned time is measured from the cursor after that first step.
            moveOnPathCoroutine = StartCoroutine(moveAlongPath(_targetCursor));
            return evaluateTime(_targetCursor);
        }
    }

    private void stopMoveCoroutine()
    {
        // Abort if already in move coroutine
        if (moveOnPathCoroutine != null)
        {
            // NOTE: we choose to stop, and NOT to initiate the new move from the current position
            StopCoroutine(moveOnPathCoroutine);
            moveOnPathCoroutine = null;
        }
    }

    /// <summary>
    /// For example, a 20 m path, a move from cursor 0 to 1 and speed 4 give 20 / 4 = 5 s. Duration
    /// mode ignores distance.
    /// </summary>
    private float evaluateTime(float _targetCursor)
    {
        if (followData.useSpeed && followData.speed > 0.0f)
        {
            float from = followPath.cursor;
            float to = _targetCursor;
            float fromMetersPath = followPath.path.ribbon.totalLength * from;
            float toMetersPath = followPath.path.ribbon.totalLength * to;
            float distToWalk = Mathf.Abs(fromMetersPath - toMetersPath);

            return distToWalk / followData.speed;
        }
        else
        {
            return followData.duration;
        }
    }

    /// <summary>
    /// The start point and total time are fixed when the coroutine begins, so the eased
    /// interpolation always goes from the starting cursor to the target.
    /// </summary>
    private IEnumerator moveAlongPath(float _targetCursor)
    {
        float from = followPath.cursor;
        float to = _targetCursor;
        float time = evaluateTime(_targetCursor);
        float timeElapsed = 0.0f;
        bool moveDone = false;
        while (!moveDone)
        {
            timeElapsed += Time.deltaTime;
            // Capping the elapsed time makes the last frame land exactly on the target and end the
            // loop.
            if (timeElapsed > time)
            {
                timeElapsed = time;
                moveDone = true;
            }

            // A zero travel time jumps straight to the target on the first frame.
            float t = time > 0.0f ? timeElapsed / time : 1.0f;

            followPath.cursor = Mathf.Lerp(from, to, t.smooth());
            updateFollowPath();
            yield return null;
        }

        // Clearing the handle on completion means a later stopMoveCoroutine does not try to stop a
        // finished coroutine.
        moveOnPathCoroutine = null;
    }

    /// <summary>
    /// Needs followPath.path to be assigned. A missing ribbon or a zero-length path leaves the
    /// nodes untouched.
    /// </summary>
    private void updateFollowPath()
    {
        Ribbon ribbon = followData.ribbon;
        if (!ribbon)
        {
            return;
        }

        float length = followData.length;
        CinematicPath path = followPath.path;
        if (path.ribbon.totalLength.approx(0.0f))
        {
            return;
        }

        followPath.clampCursor(followData);

        bool reverse = followPath.reverse;
        float reverseCoef = reverse ? -1.0f : 1.0f;
        // The step between nodes is negative, so nodes trail back from the cursor. For example,
        // length 6 with 4 nodes gives −2 m, and cursor 0.5 on a 20 m path puts the nodes at 10, 8,
        // 6 and 4 m.
        float ribbonLengthInPath = -1.0f * length / (ribbon.nodeCount - 1);
        float fullPathLength = path.ribbon.totalLength;
        float pathCursor = followPath.cursor;
        float distLookForPathPos = fullPathLength * pathCursor;
        float maxCursorMetersOnPath = distLookForPathPos;
        float minCursorMetersOnPath = distLookForPathPos;

        int nodeCount = ribbon.nodes.Length;
        for(int i = 0; i < nodeCount; ++i)
        {
            // Without reverse, the last node sits at the cursor and the first node trails behind
            // it. With reverse, the order is swapped.
            SplineNode node = ribbon.nodes[reverse ? i : nodeCount - i - 1];

            Vector3 worldPos;
            Vector3 worldDir;
            path.getWorldPosDirAtDistance(distLookForPathPos, out worldPos, out worldDir);

            Vector3 localPos = ribbon.transform.InverseTransformPoint(worldPos);
            node.pos = localPos;

            // Smooth nodes get tangents aligned with the path direction. Their lengths are kept,
            // and reverse flips the tangent sign.
            if (node.tangentMode == PointTangentMode.Smooth)
            {
                Vector3 localDir = ribbon.transform.InverseTransformVector(worldDir);
                if (localDir.sqrMagnitude < 0.001f)
                {
                    continue;
                }

                node.leftTan = -1f * reverseCoef * node.leftTan.magnitude * localDir;
                node.rightTan = 1.0f * reverseCoef * node.rightTan.magnitude * localDir;
            }

            // Because distance only decreases along the loop, the maximum stays at the cursor and
            // the minimum follows the tail. Together they give the span reported to vortices.
            if (distLookForPathPos < minCursorMetersOnPath)
            {
                minCursorMetersOnPath = distLookForPathPos;
            }
            else if (distLookForPathPos > maxCursorMetersOnPath)
            {
                maxCursorMetersOnPath = distLookForPathPos;
            }

            distLookForPathPos += ribbonLengthInPath;
            // Clamping keeps every node on the path. Nodes that would fall before the path start
            // pile up at 0 m.
            distLookForPathPos = Mathf.Clamp(distLookForPathPos, 0.0f, fullPathLength);
        }

        ribbon.forceUpdate();

        foreach (EelVortex vortex in vortexOnPath)
        {
            vortex.onEelMove(minCursorMetersOnPath, maxCursorMetersOnPath);
        }
    }

    /// <summary>
    /// Reacts only to edits of its own path, so the body follows that path while it is changed in
    /// the editor.
    /// </summary>
    void IEventListener<EditorPathUpdateEvent>.onEvent(EditorPathUpdateEvent _data)
    {
        if (_data.sender != followPath.path)
        {
            return;
        }

        updateFollowPath();
    }

    /// <summary>
    /// True once any Exit vortex on this path reports that the body's front has passed its attach
    /// point. Situations poll this to chain sequences.
    /// </summary>
    public bool hasHeadInsideExit()
    {
        foreach (EelVortex vortex in vortexOnPath)
        {
            if (vortex.type == EelVortex.Type.Exit && vortex.hasHeadInside())
            {
                return true;
            }
        }

        return false;
    }
}

}
