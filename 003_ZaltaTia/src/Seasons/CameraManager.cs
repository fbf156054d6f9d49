/*
 * Drives a perspective camera for a side-on game. Each LateUpdate it picks the camera zone around
 * the main subject and eases zoom and offset. It then builds a target rectangle around every
 * registered subject, clamps it against wall, floor and ceiling polylines found by raycasts, and
 * eases the camera position toward it. Subjects live in a list, and a stack holds the main subject
 * at index 0; changing the main subject blends a virtual rectangle over a transition duration.
 * Registered cutscene cameras can take over position and rotation, and shake, idle drift and spin
 * are layered on top. initInternal must run first because it publishes the instance through
 * Manager.camera, which the shake and rotation code read back.
 */
using System.Collections.Generic;
using UnityEngine;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using Swing;
using Swing.Farseer;
using Swing.Farseer.Stick;
using Swing.Perlin;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Abstract manager derived from BaseManager. All per-frame work happens in the LateUpdate
    /// override, after other scripts have moved the subjects during Update.
    /// </summary>
    public abstract class CameraManager : BaseManager
    {
        /// <summary>
        /// Which transition the cutscene camera position is in. None means that position is copied
        /// straight from the active cutscene camera each frame.
        /// </summary>
        public enum LerpState
        {
            None,
            InGameToCutscene,
            CutsceneToInGame,
            CutsceneToCutscene,
            CutsceneDriven
        }

        /// <summary>
        /// Used as a stack: the last entry is the active cutscene camera, and unregistering falls
        /// back to the entry below it.
        /// </summary>
        private readonly List<CutsceneCamera> cutsceneCameras = new List<CutsceneCamera>();
        private CutsceneCamera currentCutsceneCamera;
        /// <summary>
        /// Selects whether position, renderPosition and renderRotation read the cutscene fields or
        /// the game-follow fields.
        /// </summary>
        private bool useCutsceneCamera;
        private Vector3 m_cutsceneCameraPosition;
        private Quaternion cutsceneCameraRotation;
        private LerpState lerpState = LerpState.None;
        /// <summary>
        /// Copied from the camera's lerpSpeedIn or lerpSpeedOut when a smooth transition starts,
        /// and passed to Math2d.interpolateTo every frame of that transition.
        /// </summary>
        private float lerpSpeed;

        /// <summary>
        /// Rewritten every frame by updateCameraShake and added to both render positions.
        /// </summary>
        public Vector3 shakeOffset { get; set; }
        /// <summary>
        /// Baseline for updateCameraShake. A shake instance only replaces an axis of it when that
        /// instance's offset on the axis is larger in magnitude.
        /// </summary>
        public Vector3 cutsceneShakeOffset { get; set; }

        public CameraTarget cinematicCameraSubject { get; set; }

        public void register(CameraTarget _target)
        {
        }

        public void unregister(CameraTarget _target)
        {
        }

        public Vector3 cutsceneCameraPosition
        {
            get { return m_cutsceneCameraPosition; }
        }

        public LerpState cutsceneCameraLerpState
        {
            get { return lerpState; }
        }

        /// <summary>
        /// Remove followed by Add means re-registering moves the camera to the top instead of
        /// duplicating it. The new camera always becomes current, and the change handler resets
        /// lerpState.
        /// </summary>
        public void register(CutsceneCamera _camera)
        {
            cutsceneCameras.Remove(_camera);
            cutsceneCameras.Add(_camera);

            onCutsceneCameraChanged(currentCutsceneCamera, _camera);
        }

        /// <summary>
        /// After removal the most recently registered remaining camera becomes current. If the
        /// removed camera was not current, prev and next are the same camera, so neither branch of
        /// the handler runs and it simply re-snaps to that camera.
        /// </summary>
        public void unregister(CutsceneCamera _camera)
        {
            cutsceneCameras.Remove(_camera);

            if (cutsceneCameras.Count > 0)
                onCutsceneCameraChanged(currentCutsceneCamera, cutsceneCameras[cutsceneCameras.Count - 1]);
            else
                onCutsceneCameraChanged(currentCutsceneCamera, null);
        }

        /// <summary>
        /// Chooses how to move from the previous camera to the next. Unity's object-to-bool test
        /// treats null and destroyed cameras alike. Going from one non-null camera to another hits
        /// neither branch, so lerpState stays None and the final block snaps straight to the new
        /// camera.
        /// </summary>
        private void onCutsceneCameraChanged(CutsceneCamera _prev, CutsceneCamera _next)
        {
            currentCutsceneCamera = _next;
            lerpState = LerpState.None;

            // Entering a camera cutscene
            if (!_prev && _next)
            {
                // Smooth entry only happens in play mode. In the editor the final block snaps
                // instead. The lerp starts from the game camera's own position and rotation, so
                // the view does not jump. Only the position is lerped: the rotation stays at the
                // game rotation until the lerp ends and the state falls back to None, and then
                // updateCutsceneCamera copies the camera's rotation.
                if (Application.isPlaying && (_next.lerpMode == CutsceneCamera.LerpMode.SmoothIn || _next.lerpMode == CutsceneCamera.LerpMode.SmoothInOut))
                {
                    lerpState = LerpState.InGameToCutscene;
                    lerpSpeed = currentCutsceneCamera.lerpSpeedIn;
                    useCutsceneCamera = true;

                    m_cutsceneCameraPosition = m_position;
                    cutsceneCameraRotation = rotation;
                }
                else if (_next.lerpMode == CutsceneCamera.LerpMode.CutsceneDriven)
                {
                    lerpState = LerpState.CutsceneDriven;
                    useCutsceneCamera = true;
                    m_cutsceneCameraPosition = m_position;
                    cutsceneCameraRotation = rotation;
                }
            }

            // Exiting a camera cutscene
            if (_prev && !_next)
            {
                // Smooth exit starts from the leaving camera's transform and eases toward
                // m_position, which keeps following the subjects in the meantime.
                if (Application.isPlaying && (_prev.lerpMode == CutsceneCamera.LerpMode.SmoothOut || _prev.lerpMode == CutsceneCamera.LerpMode.SmoothInOut))
                {
                    lerpState = LerpState.CutsceneToInGame;
                    lerpSpeed = _prev.lerpSpeedOut;
                    useCutsceneCamera = false;

                    m_cutsceneCameraPosition = _prev.transform.position;
                    cutsceneCameraRotation = _prev.transform.rotation;
                }
                else if (_prev.lerpMode == CutsceneCamera.LerpMode.CutsceneDriven)
                {
                    lerpState = LerpState.None;
                    useCutsceneCamera = false;
                }
            }

            // Runs in edit mode whatever the state, and in play mode when no transition was
            // chosen. When no camera remains, the cutscene fields keep their last values but are
            // no longer read through position.
            if (!Application.isPlaying || lerpState == LerpState.None)
            {
                useCutsceneCamera = currentCutsceneCamera != null;
                if (currentCutsceneCamera)
                {
                    m_cutsceneCameraPosition = currentCutsceneCamera.transform.position;
                    cutsceneCameraRotation = currentCutsceneCamera.transform.rotation;
                }
            }
        }

        /// <summary>
        /// Recomputes the rectangles instantly and bypasses the allowSubjectsUpdate gate, so game
        /// following resumes from the correct spot. m_positionPrev is then overwritten so
        /// updateSpeed does not count the snap as motion while the game position is in use.
        /// </summary>
        public void onCutsceneCameraDrivenLerpModeChange()
        {
            updateRect(true, true);
            position.xy((Vector2)targetPosition);
            m_positionPrev = position;
        }

        /// <summary>
        /// Vector3.Lerp clamps the factor to 0..1. For example, with a factor of 0.25, game x at 0
        /// and camera x at 8, the result is x 2. If the camera is gone or has left cutscene-driven
        /// mode, the state drops to None and the next frame snaps.
        /// </summary>
        private void updateCutsceneDrivenLerpPosition()
        {
            if (currentCutsceneCamera && currentCutsceneCamera.lerpMode == CutsceneCamera.LerpMode.CutsceneDriven)
                m_cutsceneCameraPosition = Vector3.Lerp(m_position,
                    currentCutsceneCamera.transform.position, currentCutsceneCamera.cutsceneDrivenTransitionLerp);
            else
                lerpState = LerpState.None;
        }

        /// <summary>
        /// Outside edit mode, the first branch is reached only with lerpState None, so its
        /// CutsceneDriven case matters only in the editor. The second branch advances a running
        /// transition. A true return from interpolateTo marks arrival and ends the transition.
        /// </summary>
        private void updateCutsceneCamera(float _dt)
        {
            if (!Application.isPlaying || lerpState == LerpState.None)
            {
                useCutsceneCamera = currentCutsceneCamera != null;
                switch (lerpState)
                {
                    case LerpState.CutsceneDriven:
                        updateCutsceneDrivenLerpPosition();
                        break;
                    default:
                        if (currentCutsceneCamera)
                        {
                            m_cutsceneCameraPosition = currentCutsceneCamera.transform.position;
                            cutsceneCameraRotation = currentCutsceneCamera.transform.rotation;
                        }
                        break;
                }
            }
            else
            {
                switch (lerpState)
                {
                    case LerpState.CutsceneDriven:
                        updateCutsceneDrivenLerpPosition();
                        break;
                    case LerpState.InGameToCutscene:
                        // The target is the camera's live transform, so a moving cutscene camera
                        // is chased until the lerp catches it.
                        if (currentCutsceneCamera && Math2d.interpolateTo(m_cutsceneCameraPosition, currentCutsceneCamera.transform.position, _dt, lerpSpeed, out m_cutsceneCameraPosition))
                            lerpState = LerpState.None;
                        break;
                    case LerpState.CutsceneToInGame:
                        // The target is m_position, which cameraToTarget updated earlier this
                        // frame, so the return lands on the current follow position.
                        if (Math2d.interpolateTo(m_cutsceneCameraPosition, m_position, _dt, lerpSpeed, out m_cutsceneCameraPosition))
                            lerpState = LerpState.None;
                        break;
                    // With None, CutsceneDriven and both smooth states handled above, only
                    // CutsceneToCutscene reaches this case, and it snaps like the None case.
                    default:
                        useCutsceneCamera = currentCutsceneCamera != null;
                        if (currentCutsceneCamera)
                        {
                            m_cutsceneCameraPosition = currentCutsceneCamera.transform.position;
                            cutsceneCameraRotation = currentCutsceneCamera.transform.rotation;
                        }
                        break;
                }
            }
            // Writes m_position directly and skips the setter, so m_positionPrev is untouched.
            // Because this runs after updateRect in LateUpdate, the override wins for rendering
            // and for updateSpeed, and next frame's follow eases on from here.
            if (currentCutsceneCamera && currentCutsceneCamera.affectGamePosition)
                m_position = m_cutsceneCameraPosition;
        }



        /// <summary>
        /// Parameters for the idle drift. speed scales time per axis, and initOffset moves each
        /// axis to a different part of the noise so x and y do not move together.
        /// </summary>
        [DependsOn("useIdleMove")] public IdleMoveParam idleMoveParam = new IdleMoveParam { amplitude = new Vector2(0.2f, 0.1f), speed = new Vector2(0.2f, 0.15f), initOffset = new Vector2(-100, 1000) };
        public bool useIdleMove;

        [System.Serializable]
        public struct IdleMoveParam
        {
            public Vector2 amplitude;
            public Vector2 speed;
            public Vector2 initOffset;
            /// <summary>
            /// Rate at which the drift strength fades between 0 and 1. The initializer above leaves
            /// it at 0.
            /// </summary>
            public float powerSmoothSpeed;
        }

        private Vector3 perlinOffset;
        private float perlinOffsetPower;

        /// <summary>
        /// Idle drift from 1D simplex noise. Each axis samples time × speed + initOffset; for
        /// example, at 10 s the x sample is 10×0.2−100 = −98. The code maps a noise value v to
        /// (v−0.5)×2, so 0.75 becomes 0.5; with full power and amplitude 0.2 that gives a 0.1 x
        /// offset. realtimeSinceStartup ignores Time.timeScale, so the drift continues while the
        /// game is paused. When drift is disabled, perlinOffsetPower is kept, and re-enabling
        /// resumes from it.
        /// </summary>
        private void updatePerlinOffset(float _dt)
        {
            if(!useIdleMove)
            {
                perlinOffset = Vector3.zero;
                return;
            }
            // Strength 1 with no cutscene camera or one that allows idle movement, otherwise 0, so
            // a cutscene can fade the drift out.
            float targetPower = currentCutsceneCamera ? (currentCutsceneCamera.allowIdleMove ? 1 : 0) : 1;
            perlinOffsetPower = Math2d.interpolateTo(perlinOffsetPower, targetPower, _dt, idleMoveParam.powerSmoothSpeed);
            var time = Time.realtimeSinceStartup * idleMoveParam.speed + idleMoveParam.initOffset;
            perlinOffset.x = (SimplexNoise.Generate(time.x) - 0.5f) * 2 * perlinOffsetPower * idleMoveParam.amplitude.x;
            perlinOffset.y = (SimplexNoise.Generate(time.y) - 0.5f) * 2 * perlinOffsetPower * idleMoveParam.amplitude.y;
            perlinOffset.z = 0;
        }

        /// <summary>
        /// Used as baseTargetZoom outside any zone. Because projectRect turns currentBaseZoom into
        /// the visible height, this means 15 world units tall at the subject's plane.
        /// </summary>
        public const float defaultZoom = 15;
        public const float defaultZoomHalf = defaultZoom * 0.5f;
        public const float zoomMin = 1f;
        public const float defaultTransitionSpeed = 1f;

        /// <summary>
        /// Finished instances are collected in the second list during iteration and removed
        /// afterwards, so the first list is never changed while it is being looped over.
        /// </summary>
        private readonly List<CameraShakeInstance> cameraShakeInstances = new List<CameraShakeInstance>(10);
        private readonly List<CameraShakeInstance> cameraShakeInstancesDone = new List<CameraShakeInstance>(10);

        /// <summary>
        /// Returns the handle so the caller can end the shake early through stop.
        /// </summary>
        public CameraShakeInstance play(FeedbackCamera _feedbackCamera)
        {
            CameraShakeInstance shakeInstance = new CameraShakeInstance();
            shakeInstance.play(_feedbackCamera);
            cameraShakeInstances.Add(shakeInstance);
            return shakeInstance;
        }

        /// <summary>
        /// Takes the handle by ref and nulls it, so a second stop on the same variable does
        /// nothing.
        /// </summary>
        public void stop(ref CameraShakeInstance _shakeInstance)
        {
            if (_shakeInstance == null)
                return;

            _shakeInstance.stop();
            cameraShakeInstances.Remove(_shakeInstance);
            _shakeInstance = null;
        }

        /// <summary>
        /// Drops every instance without calling stop on it, and zeroes both offsets so no leftover
        /// shake is rendered.
        /// </summary>
        private void clearShakes()
        {
            cameraShakeInstances.Clear();
            cameraShakeInstancesDone.Clear();
            Manager.camera.cutsceneShakeOffset = Vector3.zero;
            Manager.camera.shakeOffset = Vector3.zero;
        }

        /// <summary>
        /// Keeps the strongest offset per axis rather than a sum. For example, with a zero baseline
        /// and instances at (0.3, −0.1, 0) and (−0.5, 0.05, 0), the result is (−0.5, −0.1, 0). An
        /// instance that finishes this frame adds nothing.
        /// </summary>
        private void updateCameraShake(float _dt)
        {
            Vector3 shakeV = Manager.camera.cutsceneShakeOffset;

            for (int i = 0; i < cameraShakeInstances.Count; i++)
            {
                CameraShakeInstance shakeInstance = cameraShakeInstances[i];
                shakeInstance.update(_dt);
                if (shakeInstance.isPlaying() == false)
                    cameraShakeInstancesDone.Add(shakeInstance);
                else
                {
                    if (Mathf.Abs(shakeInstance.offset.x) > Mathf.Abs(shakeV.x))
                        shakeV.x = shakeInstance.offset.x;
                    if (Mathf.Abs(shakeInstance.offset.y) > Mathf.Abs(shakeV.y))
                        shakeV.y = shakeInstance.offset.y;
                    if (Mathf.Abs(shakeInstance.offset.z) > Mathf.Abs(shakeV.z))
                        shakeV.z = shakeInstance.offset.z;
                }
            }
            Manager.camera.shakeOffset = shakeV;

            for (int i = 0; i < cameraShakeInstancesDone.Count; i++)
            {
                CameraShakeInstance shakeInstance = cameraShakeInstancesDone[i];
                cameraShakeInstances.Remove(shakeInstance);
            }
            cameraShakeInstancesDone.Clear();
        }

        /// <summary>
        /// Uses the target zoom rather than the eased one. For example, a zone zoom of 30 gives 2.
        /// </summary>
        public float normalizeZoomRatio
        {
            get { return baseTargetZoom / defaultZoom; }
        }

        public float oneOverNormalizeZoomRatio
        {
            get { return 1f / normalizeZoomRatio; }
        }

        public float getInsideCameraRectFactor(Vector2 _position, float _deflateFollowRectFactor, float _inflateFollowRectFactor)
        {
            return 0f;
        }

        /// <summary>
        /// Overlap test on x and y only, so a bounds box partly in view counts as contained.
        /// </summary>
        public bool contains(Bounds _bounds)
        {
            return currentRect.Overlaps(new Rect(_bounds.min,_bounds.size));
        }

        /// <summary>
        /// currentRect is the area visible at the main subject's depth, so points are tested
        /// against that plane.
        /// </summary>
        public bool contains(Vector2 _point)
        {
            return currentRect.Contains(_point);
        }

        /// <summary>
        /// Reused by all four casts. Only endPos and the edge filter change between them.
        /// </summary>
        private RayCastParams castParams;
        /// <summary>
        /// Read by filterConstraintPolylineCallback, so each cast stops only on the edge kind it is
        /// looking for.
        /// </summary>
        private EdgeType currentCastEdgeType;

        /// <summary>
        /// Casts 10000 units left and right for walls, down for floors and up for ceilings,
        /// starting from the main subject. A miss leaves that side unbounded at float.MinValue or
        /// MaxValue. The result replaces the previous constraints every call, so bounds never carry
        /// over between frames.
        /// </summary>
        private void raycastConstraints()
        { 
            castParams.callback = filterConstraintPolylineCallback;
            castParams.depth = mainSubject.position.z;
            castParams.startPos = mainSubject.position;
            castParams.collisionGroup = CollisionGroup.PolylineCollision;

            RayCastResult results;
            var cMin = constraintMin;
            var cMax = constraintMax;

            currentCastEdgeType = EdgeType.Wall;
            castParams.endPos = castParams.startPos + Vector2.left * 10000;
            results = PhysicsWorld.collision.raycastChain(ref castParams, true);
            cMin.x = results.success ? results.posAtTOI.x : float.MinValue;

            currentCastEdgeType = EdgeType.Wall;
            castParams.endPos = castParams.startPos + Vector2.right * 10000;
            results = PhysicsWorld.collision.raycastChain(ref castParams, true);
            cMax.x = results.success ? results.posAtTOI.x : float.MaxValue;

            currentCastEdgeType = EdgeType.Floor;
            castParams.endPos = castParams.startPos + Vector2.down * 10000;
            results = PhysicsWorld.collision.raycastChain(ref castParams, true);
            cMin.y = results.success ? results.posAtTOI.y : float.MinValue;

            currentCastEdgeType = EdgeType.Ceiling;
            castParams.endPos = castParams.startPos + Vector2.up * 10000;
            results = PhysicsWorld.collision.raycastChain(ref castParams, true);
            cMax.y = results.success ? results.posAtTOI.y : float.MaxValue;

            constraintMin = cMin;
            constraintMax = cMax;
        }

        /// <summary>
        /// Accepts a chain fixture only when ChainEdge classifies the hit edge as the type the
        /// current cast wants.
        /// </summary>
        private bool filterConstraintPolylineCallback(Fixture _fixture, int _index)
        {
            EdgeType result = ChainEdge.getType(_fixture, _index, 1.2217305f, 1.3962634f);
            return result == currentCastEdgeType;
        }

        /// <summary>
        /// Works in three steps: shrink, push to keep the subject in view, then shift back inside
        /// the bounds. Shrinking keeps the aspect ratio. For example, with aspect 1.78, a 40×22.5
        /// rectangle and a 30×20 box, the height becomes 20 and the width 35.6; the width is still
        /// too wide, so it becomes 30 and the height 16.875. With both sides unbounded the
        /// difference overflows to infinity, so no size clamp happens.
        /// </summary>
        private void clampRectWithConstraints(ref Rect rectToClamp)
        {
            if (ignorePolylineConstraints)
                return;
            
            // First clamp size
            Vector2 destSize = constraintMax - constraintMin;
            if (rectToClamp.width > destSize.x || rectToClamp.height > destSize.y)
            {
                float aspect = Camera.main.aspect;
                if (rectToClamp.height > destSize.y)
                {
                    rectToClamp.height = Mathf.Max(1, destSize.y);
                    rectToClamp.width = aspect * rectToClamp.height;
                }
                if (rectToClamp.width > destSize.x)
                {
                    rectToClamp.width = destSize.x;
                    rectToClamp.height = rectToClamp.width / aspect;
                    if (rectToClamp.height < 1)
                        rectToClamp.width = aspect * rectToClamp.height;
                }
            }

            // Then clamp top/left
            Vector2 offset = Vector2.zero;
            // Its size equals the eased zoom, so the spare margin around the virtual subject
            // rectangle is half of its size minus that rectangle's size.
            Rect projectedRect = projectRect(mainSubject.position.z);
            // A positive distance means the rectangle's max edge has fallen short of the subject's
            // max edge plus half the spare margin plus the offset, so the rectangle moves up or
            // right by that amount.
            float distance = virtualMainSubjectRect.max.x + (projectedRect.width - virtualMainSubjectRect.width) / 2 - rectToClamp.max.x + currentOffset.x;
            if (distance > 0)
                offset.x += distance;
            distance = virtualMainSubjectRect.max.y + (projectedRect.height - virtualMainSubjectRect.height) / 2 - rectToClamp.max.y + currentOffset.y;
            if (distance > 0)
                offset.y += distance;
            rectToClamp.center += offset;

            // Then clamp bottom/right
            offset = Vector2.zero;
            // The max side is checked first. If the rectangle is still wider than the box, it is
            // aligned to constraintMax.
            Vector2 distanceMax = rectToClamp.max - constraintMax;
            Vector2 distanceMin = rectToClamp.min - constraintMin;
            if (distanceMax.x > 0)
                offset.x = -distanceMax.x;
            else if (distanceMin.x < 0)
                offset.x = -distanceMin.x;
            if (distanceMax.y > 0)
                offset.y = -distanceMax.y;
            else if (distanceMin.y < 0)
                offset.y = -distanceMin.y;
            rectToClamp.center += offset;
        }

        /// <summary>
        /// Places the camera at the depth where currentBaseZoom fits, so the returned height always
        /// equals the eased zoom. For example, with FOV 60 the half-angle tangent is 0.577; a zoom
        /// of 15 puts the camera 12.99 units from the plane and gives 15 × (15 × aspect).
        /// </summary>
        public Rect projectRect(float _planeZ)
        {
            Vector3 pos = position;
            pos.z = computeDepth(_planeZ, currentBaseZoom);
            float depth = Mathf.Abs(pos.z - _planeZ);
            float tangente = cameraTangenteAngle();
            float height = tangente * depth * 2;
            float width = height * Camera.main.aspect;
            return Rect.MinMaxRect(pos.x - width * 0.5f, pos.y - height * 0.5f, pos.x + width * 0.5f, pos.y + height * 0.5f);
        }

        /// <summary>
        /// Same projection, for an arbitrary camera position.
        /// </summary>
        public Rect projectRect(Vector3 _camPos, float _planeZ)
        {
            Vector3 pos = _camPos;
            float depth = Mathf.Abs(pos.z - _planeZ);
            float tangente = cameraTangenteAngle();
            float height = tangente * depth * 2;
            float width = height * Camera.main.aspect;
            return Rect.MinMaxRect(pos.x - width * 0.5f, pos.y - height * 0.5f, pos.x + width * 0.5f, pos.y + height * 0.5f);
        }

        /// <summary>
        /// Uses the camera's actual z, so the result is what is visible right now while the zoom is
        /// still easing.
        /// </summary>
        public Rect projectRectAtCurrentDepth(float _planeZ)
        {
            Vector3 pos = position;
            float depth = Mathf.Abs(pos.z - _planeZ);
            float tangente = cameraTangenteAngle();
            float height = tangente * depth * 2;
            float width = height * Camera.main.aspect;
            return Rect.MinMaxRect(pos.x - width * 0.5f, pos.y - height * 0.5f, pos.x + width * 0.5f, pos.y + height * 0.5f);
        }

        /// <summary>
        /// targetPosition takes its z of 0 from the Vector2 conversion in updateRect, so depth is
        /// measured from the z = 0 plane.
        /// </summary>
        private float computeTargetDepth()
        {
            return computeDepth(targetPosition.z, targetRect.height);
        }

        public float targetDepth()
        {
            return computeDepth(targetPosition.z, targetRect.height);
        }

        /// <summary>
        /// Moves toward negative z by half the height divided by the tangent. For example, a plane
        /// at 0 with height 15 and FOV 60 gives −12.99.
        /// </summary>
        public float computeDepth(float _planeZ, float _height)
        {
            return _planeZ - _height * 0.5f / cameraTangenteAngle();
        }

        /// <summary>
        /// Converts the width to an equivalent height and keeps the larger, so both dimensions fit.
        /// For example, with size 40×10 and aspect 2, the result is max(10, 20) = 20.
        /// </summary>
        public float computeDepth(float _planeZ, Vector2 _size)
        {
            float ratioSized = Mathf.Max(_size.y, _size.x / Camera.main.aspect);
            return computeDepth(_planeZ, ratioSized);
        }

        /// <summary>
        /// Unity's fieldOfView is the vertical angle, so this tangent relates visible half-height
        /// to distance.
        /// </summary>
        private float cameraTangenteAngle()
        {
            return Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        /// <summary>
        /// Only ever grows one dimension to reach the screen aspect and never shrinks either. With
        /// aspect 2, (10, 8) becomes (16, 8) and (20, 8) becomes (20, 10). The negated comparison
        /// sends a NaN width to the first branch.
        /// </summary>
        public Vector2 fitSizeToAspectRatio(Vector2 size)
        {
            float horizontalToVertical = size.y * Camera.main.aspect;

            // Choose the vertical dimension as the limiting one
            if (!(size.x >= horizontalToVertical))
            {
                return new Vector2(horizontalToVertical, size.y);
            }
            // Choose the horizontal limit being the limiting one
            else
            {
                return new Vector2(size.x, size.x / Camera.main.aspect);
            }
        }

        public bool smooth
        {
            get { return true; }
        }

        /// <summary>
        /// Updated only by the position setter. updateSpeed reads the difference.
        /// </summary>
        private Vector3 m_positionPrev;
        private Vector3 m_position;

        /// <summary>
        /// Reads the cutscene position while a cutscene camera is in use. Writes always go to the
        /// game-follow position and record the previous value.
        /// </summary>
        public Vector3 position
        {
            get { return useCutsceneCamera ? m_cutsceneCameraPosition : m_position; }
            private set
            {
                m_positionPrev = m_position;
                m_position = value;
            }
        }

        /// <summary>
        /// Changed only by updateCameraRotation.
        /// </summary>
        public Angle angle { get; private set; }
        public Quaternion rotation { get { return angle.toQuaternion(); } }

        /// <summary>
        /// Adds idle drift and shake to whichever base position is active.
        /// </summary>
        public Vector3 renderPosition
        {
            get
            {
                return perlinOffset + (useCutsceneCamera ? m_cutsceneCameraPosition + shakeOffset : position + shakeOffset);
            }
        }

        /// <summary>
        /// Ignores any cutscene camera and adds drift and shake to the game-follow position.
        /// </summary>
        public Vector3 renderPositionSubjectOnly
        {
            get
            {
                return perlinOffset + m_position + shakeOffset;
            }
        }

        public Quaternion renderRotation
        {
            get
            {
                return useCutsceneCamera ? cutsceneCameraRotation : rotation;
            }
        }

        /// <summary>
        /// The clamped goal at the subject plane. currentRect is the area visible now, and
        /// currentSubRect is currentRect inset by followAccelerationMargin on each side; for
        /// example, 26.7×15 with margin 3 becomes 20.7×9.
        /// </summary>
        public Rect targetRect { get; private set; }

        public Rect currentRect { get; private set; }

        public Rect currentSubRect { get; private set; }

        public bool hasMultiSubjects
        {
            get { return subjectList.Count > 1; }
        }

        /// <summary>
        /// Set by unregister(CameraZone) and consumed by the next refreshCurrentZone, so leaving
        /// the zone still runs its subject cleanup.
        /// </summary>
        private CameraZone currentZoneUnregistering
        {
            get; set;
        }

        public CameraZone currentZone
        {
            get;
            private set;
        }

        public bool ignorePolylineConstraints
        {
            get { return currentZone != null && currentZone.ignorePolylineConstraints; }
        }

        public Vector2 constraintMin { get; private set; }
        public Vector2 constraintMax { get; private set; }
        public float baseTargetZoom { get; private set; }

        /// <summary>
        /// Height of the constraint box, which is infinite when floor and ceiling are both
        /// unbounded because the subtraction overflows. computeZoomAndOffset caps the zoom by it so
        /// the view fits between floor and ceiling.
        /// </summary>
        public float maxZoom
        {
            get
            {
                if (ignorePolylineConstraints)
                    return float.MaxValue;
                return constraintMax.y - constraintMin.y;
            
            }
        }

        public Vector2 targetOffset
        {
            get
            {
                if (currentZone == null)
                    return Vector2.zero;
                return currentZone.centerOffset;
            }
        }

        /// <summary>
        /// Starts with unbounded constraints and default zoom, and requests an instant snap so the
        /// first LateUpdate does not ease in from the origin.
        /// </summary>
        protected override void initInternal()
        {
            constraintMin = new Vector2(float.MinValue, float.MinValue);
            constraintMax = new Vector2(float.MaxValue, float.MaxValue);
            targetRect = Rect.MinMaxRect(0, 0, 0, 0);
            currentRect = Rect.MinMaxRect(0, 0, 0, 0);
            currentSubRect = Rect.MinMaxRect(0, 0, 0, 0);
            baseTargetZoom = defaultZoom;
            Manager.camera = this;
            instantCameraToTarget();
        }

        /// <summary>
        /// Clears shakes, and clears each list that still holds entries, logging an error for each
        /// one.
        /// </summary>
        protected override void resetInternal()
        {
            base.resetInternal();
            clearShakes();
            if (zoneList.Count > 0)
            {
                Debug.LogError("Camera zoneList not empty... clearing");
                zoneList.Clear();
            }
            if (subjectList.Count > 0)
            {
                Debug.LogError("Camera subjectList not empty... clearing");
                subjectList.Clear();
            }
            if (prevMainSubject as MonoBehaviour != null && !(prevMainSubject as MonoBehaviour))
            {
                Debug.LogError("Camera prevMainSubject not empty... clearing");
                prevMainSubject = null;
            }
            if (mainSubjectStack.Count > 0)
            {
                Debug.LogError("Camera mainSubjectStack not empty... clearing");
                mainSubjectStack.Clear();
            }
        }

        /// <summary>
        /// Only sets a flag. The snap happens on the next LateUpdate.
        /// </summary>
        public void instantCameraToTarget()
        {
            instantRect = true;
        }

        /// <summary>
        /// Follow runs first, then rotation and drift. The cutscene step may then override
        /// m_position, shake is gathered, and speed comes last so it measures the frame's final
        /// position.
        /// </summary>
        protected override void LateUpdate()
        {
            base.dummy_LateUpdate();

            var dt = Time.deltaTime;
            updateRect(instantRect, false);
            instantRect = false;
            updateCameraRotation(dt);
            updatePerlinOffset(dt);
            updateCutsceneCamera(dt);
            updateCameraShake(dt);
            updateSpeed(dt);
        }

        public float motionSpeed { get; private set; }

        /// <summary>
        /// Planar speed in units per second. For example, a (0.3, 0.4) step in 0.02 s gives 25. A
        /// near-zero delta, as when paused, reports 0 instead of dividing by it.
        /// </summary>
        private void updateSpeed(float _dt)
        {
            if (_dt.approx(0, 0.000001f))
            {
                motionSpeed = 0;
                return;
            }
            var posDelta = (Vector2)(m_position - m_positionPrev);
            motionSpeed = (posDelta / _dt).magnitude;
        }

        /// <summary>
        /// A cutscene camera that disallows subject updates freezes all follow logic. The zone must
        /// be refreshed before zoom, because it sets baseTargetZoom, and the zoom before the target
        /// rectangle, which is sized by currentBaseZoom.
        /// </summary>
        private void updateRect(bool _instant, bool _ignoreCutsceneCamera = false)
        {
            if (!_ignoreCutsceneCamera && currentCutsceneCamera && !currentCutsceneCamera.allowSubjectsUpdate)
                return;
            
            if (mainSubject == null)
                return;

            refreshCurrentZone();
            computeZoomAndOffset(_instant);
            computeVirtualRect();

            // Compute target rect
            targetRect = computeTargetRect();
            // Stores the unclamped centre. Clamping changes only targetRect, which cameraToTarget
            // reads.
            targetPosition = targetRect.center;
            // Casts from the subject's position this frame, so the clamp uses fresh bounds.
            raycastConstraints();

            // Clamp target rect
            Rect tempRect = targetRect;
            clampRectWithConstraints(ref tempRect);
            targetRect = tempRect;

            cameraToTarget(_instant);
            currentRect = projectRectAtCurrentDepth(mainSubject.position.z);
            tempRect.size = currentRect.size - Vector2.one * 2 * followAccelerationMargin;
            tempRect.center = currentRect.center;
            currentSubRect = tempRect;

            // Cleared only after a full update. An early return leaves the flag set for the next
            // frame that gets this far.
            mainSubjectChanged = false;
        }

        /// <summary>
        /// Works from the current zoom, offset, virtual rectangle and constraints without storing
        /// anything.
        /// </summary>
        public Rect SimulateTargetRect()
        {
            var rect = computeTargetRect();
            clampRectWithConstraints(ref rect);
            return rect;
        }

        /// <summary>
        /// A zone being unregistered is dropped first. When both values are null this branch also
        /// runs and changes nothing. The current zone stays only while it still contains the
        /// subject, and a containing zone replaces it only with strictly higher priority, so ties
        /// keep the earlier choice.
        /// </summary>
        private void refreshCurrentZone()
        {
            CameraZone prevZone = currentZone;
            if (currentZoneUnregistering == currentZone)
            {
                prevZone = currentZoneUnregistering;
                currentZoneUnregistering = null;
                currentZone = null;
            }

            if (currentZone && !currentZone.rectTransform.contains(mainSubject.position))
                currentZone = null;

            foreach (CameraZone zone in zoneList)
            {
                if (zone.rectTransform.contains(mainSubject.position))
                {
                    if (currentZone == null || zone.priority > currentZone.priority)
                        currentZone = zone;
                }
            }

            // Runs on a zone change or a new main subject. The old zone's extra subjects are
            // released and the new zone's are added. A zone without a zoom override keeps the
            // previous baseTargetZoom; only having no zone resets it to the default.
            if (prevZone != currentZone || mainSubjectChanged)
            {
                if (prevZone != null && prevZone.subjects.Length > 0)
                {
                    foreach (var subject in prevZone.subjects)
                    {
                        var castedSubject = subject as ICameraSubject;
                        if (castedSubject != null && !isMain(castedSubject))
                            unregister(castedSubject);
                    }
                }

                if (currentZone == null)
                {
                    baseTargetZoom = defaultZoom;
                    return;
                }

                if (currentZone.overrideZoom)
                {
                    baseTargetZoom = currentZone.zoom;
                }

                foreach (var subject in currentZone.subjects)
                {
                    var castedSubject = subject as ICameraSubject;
                    if (castedSubject != null && !isMain(castedSubject))
                        register(castedSubject);
                }
            }
        }

        /// <summary>
        /// Starts from a view of the eased zoom size centred on the virtual subject rectangle and
        /// grows it to take in that rectangle and every other subject. It then widens to the screen
        /// aspect and applies the zone offset last.
        /// </summary>
        private Rect computeTargetRect()
        {
            var rect = projectRect(mainSubject.position.z);
            rect.center = virtualMainSubjectRect.center;
            rect = rect.encapsulate(virtualMainSubjectRect);

            foreach (var subject in subjectList)
            {
                if (subject != mainSubject)
                    rect = rect.encapsulate(subject.rect);
            }

            Rect targetRect = rect;
            targetRect.size = fitSizeToAspectRatio(rect.size);
            targetRect.center = rect.center + currentOffset;
            return targetRect;
        }

        /// <summary>
        /// Defaults to 1 unless the current zone overrides it.
        /// </summary>
        public float transitionSpeed
        {
            get
            {
                if (currentZone == null || !currentZone.overrideTransitionSpeed)
                    return 1f;
                return currentZone.transitionSpeed;
            }
        }

        private Vector3 targetPosition;
        private Vector2 currentOffset;

        private bool instantRect;
        private bool mainSubjectChanged;

        /// <summary>
        /// Midpoints of a two-stage ease: each intermediate chases its target, and each current
        /// value chases its intermediate, which softens the start of a move.
        /// </summary>
        private Vector2 offsetIntermediate;
        private float zoomIntermediate;
        private float currentBaseZoom;

        private float currentTransitionSpeed;
        private float transitionSpeedIntermediate;

        private Vector3 posIntermediate;

        /// <summary>
        /// Each stage moves a fraction speed of the remaining gap per frame. For example, with dt
        /// 0.02 and transition speed settled at 1, a zoom change from 15 to 30 moves the
        /// intermediate to 15.3 and the current value to 15.006 after one frame. The transition
        /// speed is eased the same way; it starts at 0, so early frames move slowly.
        /// </summary>
        private void computeZoomAndOffset(bool _instant)
        {
            float tz = Mathf.Min(maxZoom, baseTargetZoom);
            if (_instant)
            {
                currentOffset = offsetIntermediate = targetOffset;
                currentBaseZoom = zoomIntermediate = tz;
            }
            else
            {
                float speed = Mathf.Clamp01(Time.deltaTime);
                transitionSpeedIntermediate += (transitionSpeed - transitionSpeedIntermediate) * speed;
                currentTransitionSpeed += (transitionSpeedIntermediate - currentTransitionSpeed) * speed;
                speed = Mathf.Min(speed * currentTransitionSpeed, 1);

                offsetIntermediate += (targetOffset - offsetIntermediate) * speed;
                currentOffset += (offsetIntermediate - currentOffset) * speed;
                zoomIntermediate += (tz - zoomIntermediate) * speed;
                currentBaseZoom += (zoomIntermediate - currentBaseZoom) * speed;
            }
        }

        /// <summary>
        /// Snaps to the existing targetRect without recomputing it.
        /// </summary>
        public void forceCameraToTarget()
        {
            if (mainSubject == null)
                return;

            cameraToTarget(true);
        }

        /// <summary>
        /// Uses the same two-stage ease. For example, with dt 0.02 and followTargetSpeed 5, the
        /// fraction is 0.1 with no multiplier and 0.2 with a multiplier of 1.
        /// </summary>
        private void cameraToTarget(bool _instant)
        {
            var pos = new Vector3(targetRect.center.x, targetRect.center.y, computeTargetDepth());
            if (_instant)
            {
                position = posIntermediate = pos;
            }
            else
            {
                float speed = Mathf.Clamp01(Time.deltaTime * followTargetSpeed * (1f + followSpeedMultiplier));
                posIntermediate += (pos - posIntermediate) * speed;
                position += (posIntermediate - position) * speed;

                // When using a CutsceneCamera, the camera isn't driven by the current sub-rect
                if (!useCutsceneCamera && cutsceneCameraLerpState == LerpState.None)
                {
                    var subjectDepth = 0.0f;
                    Vector2 normalOffset = Vector2.zero;

                    if (mainSubject.position.x < currentSubRect.xMin)
                        normalOffset.x = (mainSubject.position.x - currentSubRect.xMin);
                    else if (mainSubject.position.x > currentSubRect.xMax)
                        normalOffset.x = (mainSubject.position.x - currentSubRect.xMax);

                    if (mainSubject.position.y < currentSubRect.yMin)
                        normalOffset.y = (mainSubject.position.y - currentSubRect.yMin);
                    else if (mainSubject.position.y > currentSubRect.yMax)
                        normalOffset.y = (mainSubject.position.y - currentSubRect.yMax);

                    // Despite its name, this is the subject's per-frame displacement length.
                    subjectDepth = (mainSubject.position - lastMainSubjectPosition).magnitude;

                    bool hasNormalOffset = normalOffset != Vector2.zero;
                    // lastMainSubjectSpeed is nonzero only after an accelerating frame.
                    // Acceleration therefore starts only when the subject leaves the
                    // sub-rectangle, then continues while each step is at least as long as the
                    // last.
                    bool hasSpeed = !lastMainSubjectSpeed.approx(0, 0.000001f) && (lastMainSubjectSpeed <= subjectDepth);
                    if (hasNormalOffset || hasSpeed)
                    {
                        followSpeedMultiplier += Time.deltaTime * followAcceleration;
                        lastMainSubjectSpeed = subjectDepth;
                    }
                    else
                    {
                        // Decays at the same rate it grew and is floored at 0.
                        followSpeedMultiplier = Mathf.Max(followSpeedMultiplier - Time.deltaTime * followAcceleration, 0);
                        lastMainSubjectSpeed = 0;
                    }
                }
            }

            // Updated on instant snaps too, so the next frame does not see one huge step.
            lastMainSubjectPosition = mainSubject.position;
        }

        /// <summary>
        /// Ignores duplicates. List order decides ties between zones of equal priority.
        /// </summary>
        public void register(CameraZone _zone)
        {
            if (zoneList.Contains(_zone))
                return;

            zoneList.Add(_zone);
        }

        /// <summary>
        /// Leaves currentZone in place and marks it instead, so refreshCurrentZone can release that
        /// zone's subjects.
        /// </summary>
        public void unregister(CameraZone _zone)
        {
            zoneList.Remove(_zone);
            if (_zone == currentZone)
                currentZoneUnregistering = currentZone;
        }

        private readonly List<CameraZone> zoneList = new List<CameraZone>(10);
        /// <summary>
        /// Every subject framed by computeTargetRect.
        /// </summary>
        public List<ICameraSubject> subjectList = new List<ICameraSubject>(3);
        /// <summary>
        /// Index 0 is the main subject. Earlier mains stay below it, so popping restores them.
        /// </summary>
        private readonly List<ICameraSubject> mainSubjectStack = new List<ICameraSubject>();

        private float virtualRectFactor = 1;

        private Rect prevVirtualRect;
        private Rect virtualMainSubjectRect;
        /// <summary>
        /// Set by register and unregister. At 0, with a positive deltaTime, the division gives
        /// infinity, which clamps to 1 and finishes the blend in one frame.
        /// </summary>
        private float virtualRectBlendDuration;

        public ICameraSubject mainSubject
        {
            get { return mainSubjectStack.Count != 0 ? mainSubjectStack[0] : null; }
        }

        /// <summary>
        /// With no previous main subject there is nothing to blend from, so the rectangle follows
        /// the subject directly. A change restarts the blend from the rectangle last shown. For
        /// example, with duration 1 and dt 0.25, a move from centre (0, 0) to (8, 4) reaches (2, 1)
        /// after one frame.
        /// </summary>
        private void computeVirtualRect()
        {
            if (prevMainSubject == null)
            {
                virtualMainSubjectRect = mainSubject.rect;
                return;
            }

            if (mainSubjectChanged)
            {
                virtualRectFactor = 0f;
                prevVirtualRect = virtualMainSubjectRect;
            }

            virtualRectFactor = Mathf.Clamp01(virtualRectFactor + Time.deltaTime / virtualRectBlendDuration);

            virtualMainSubjectRect.size = prevVirtualRect.size + (mainSubject.rect.size - prevVirtualRect.size) * virtualRectFactor;
            virtualMainSubjectRect.center = prevVirtualRect.center + (mainSubject.rect.center - prevVirtualRect.center) * virtualRectFactor;
        }

        public bool isMain(ICameraSubject _subject)
        {
            return mainSubject == _subject;
        }

        public bool isRegistered(ICameraSubject _subject)
        {
            return subjectList.Contains(_subject);
        }

        /// <summary>
        /// Adds the subject at most once. With _setAsMain it becomes the top of the stack. The
        /// first main subject skips blending. A near-zero duration requests an instant snap instead
        /// of a blend. onRegister is called once on every call, including for subjects already
        /// registered.
        /// </summary>
        public void register(ICameraSubject _subject, bool _setAsMain = false, float _transitionDuration = 1f)
        {
            if (!isRegistered(_subject))
                AddSubjectToList(_subject);

            if (_setAsMain && mainSubject != _subject)
            {
                pushMainSubject(_subject);
                if (!smooth || mainSubjectStack.Count == 1)
                {
                    _subject.onRegister();
                    return;
                }

                if (_transitionDuration.approx(0))
                    instantRect = true;
                virtualRectBlendDuration = _transitionDuration;
            }
            _subject.onRegister();
        }

        /// <summary>
        /// A main subject lower in the stack is just removed. Unregistering the top one pops it;
        /// the new top is re-registered by popMainSubject, and the old one leaves subjectList. With
        /// one main subject left and a nonzero duration, the blend keeps the last duration that was
        /// set.
        /// </summary>
        public void unregister(ICameraSubject _subject, float _transitionDuration = 1f)
        {
            if (mainSubject != _subject && mainSubjectStack.Contains(_subject))
                mainSubjectStack.Remove(_subject);

            if (!subjectList.Contains(_subject))
            {
                if (subjectList.Count == 0 && prevMainSubject == _subject)
                    prevMainSubject = null;
                return;
            }

            _subject.onUnregister();

            if (mainSubject == _subject)
            {
                popMainSubject();
                if (isRegistered(_subject))
                    RemoveSubjectFromList(_subject);

                bool skipTransition = _transitionDuration.approx(0);
                if (!smooth || mainSubjectStack.Count == 1)
                {
                    if (!skipTransition)
                        return;
                }

                if (skipTransition)
                    instantRect = true;
                virtualRectBlendDuration = _transitionDuration;
            }
        }

        /// <summary>
        /// The outgoing main subject leaves subjectList and gets onUnregister, but it stays on the
        /// stack one level down. The flag makes the next updateRect refresh zones and restart the
        /// virtual rectangle blend.
        /// </summary>
        private void pushMainSubject(ICameraSubject _subject)
        {
            prevMainSubject = mainSubject;
            mainSubjectStack.Insert(0, _subject);
            if (prevMainSubject != null)
            {
                prevMainSubject.onUnregister();
                RemoveSubjectFromList(prevMainSubject);
            }

            mainSubjectChanged = true;
        }

        /// <summary>
        /// Records the popped subject as the blend source. The new top is registered again, which
        /// calls its onRegister, because pushMainSubject took it out of subjectList.
        /// </summary>
        private void popMainSubject()
        {
            if (mainSubjectStack.Count == 0)
                return;

            prevMainSubject = mainSubjectStack[0];
            mainSubjectStack.RemoveAt(0);

            if (mainSubject != null && !isRegistered(mainSubject))
                register(mainSubject);

            mainSubjectChanged = true;
        }

        /// <summary>
        /// Raw list add with no duplicate check or callbacks. register wraps it with both.
        /// </summary>
        public void AddSubjectToList(ICameraSubject _subject)
        {
            subjectList.Add(_subject);
        }

        public void RemoveSubjectFromList(ICameraSubject _subject)
        {
            subjectList.Remove(_subject);
        }

        private ICameraSubject prevMainSubject;

        private float followSpeedMultiplier;
        private Vector3 lastMainSubjectPosition;
        private float lastMainSubjectSpeed;

        /// <summary>
        /// How much per second followSpeedMultiplier grows while the subject pushes the view, and
        /// shrinks afterwards.
        /// </summary>
        public float followAcceleration = 2f;
        /// <summary>
        /// Inset of currentSubRect. The subject leaving this inner area starts follow acceleration.
        /// </summary>
        public float followAccelerationMargin = 3f;

        [Tooltip("Follow speed (used as a multiplier on the camera follow linear interpolation")]
        public float followTargetSpeed = 5f;

        private enum RotationState
        {
            NoRotation,
            Rotation,
            StopRotation
        }

        private RotationState cameraRotationState;
        private float rotationSpeed;

        private Angle rotationTarget;

        /// <summary>
        /// Spins continuously by _speed degrees per second until stopRotation is called.
        /// </summary>
        public void startRotation(float _speed)
        {
            rotationSpeed = _speed;
            cameraRotationState = RotationState.Rotation;
        }

        /// <summary>
        /// Eases back to 0 degrees instead of stopping at the current angle.
        /// </summary>
        public void stopRotation()
        {
            rotationTarget = Angle.fromDegrees(0);
            cameraRotationState = RotationState.StopRotation;
        }

        /// <summary>
        /// While stopping, each frame covers clamp01(deltaTime × 3) of the shortest remaining
        /// delta, which is 6% at dt 0.02. The target is always 0 degrees here, so comparing the
        /// delta with it waits for the delta to come near zero, and the angle then snaps.
        /// </summary>
        private void updateCameraRotation(float _dt)
        {
            switch (cameraRotationState)
            {
                case RotationState.Rotation:
                    var targetAngle = angle;
                    targetAngle.deg += _dt * rotationSpeed;
                    angle = targetAngle;
                    break;
                case RotationState.StopRotation:
                    var angleDelta = Angle.getShortestDelta(Manager.camera.angle, rotationTarget);
                    angle += angleDelta * Mathf.Clamp01(Time.deltaTime * 3);
                    if (angleDelta.approx(rotationTarget))
                    {
                        angle = rotationTarget;
                        cameraRotationState = RotationState.NoRotation;
                    }
                    break;
            }
        }
    }
}
