/*
 * Draws a ribbon between two transforms and reshapes it every frame. attach stores the endpoints
 * and fades the ribbon in, and detach fades it out. A single coroutine slot moves visibilityLerp,
 * which sets the alpha. While attached, LateUpdate tracks how the "from" transform moves, then
 * rewrites the first and last spline nodes by Mode and forces the ribbon to rebuild. The elastic
 * modes divide by maxLen, so callers set it before using those modes.
 */
using UnityEngine;
using System.Collections;
using Swing.Geometry;
using ZaltaTia.MaterialModifier;

namespace ZaltaTia.Seasons {
  using Ribbon = Swing.Geometry.Ribbon;
  using RibbonRenderer = Swing.Geometry.RibbonRenderer;

  public abstract class SpiritualLink : BaseMonoBehaviour {
    public enum Mode {
      PerturbatedDir,
      AlongUp,
      FixedDir,
      Elastic,
      ElasticBreakable
    }

    /// <summary>
    /// Pins the ribbon's first node (From) or last node (To) to a transform, given in the ribbon's
    /// local space; init must run before update or transform is null.
    /// </summary>
    private class AttachementInfo {
      public enum Type {
        From,
        To
      };
      public Transform transform { get; private set; }
      private Type type { get; set; }
      public AttachementInfo(Type _type) {
        type = _type;
      }
      public void init(Transform _transform) {
        transform = _transform;
      }
      public void update(Ribbon _ribbon) {
        int index = type == Type.From ? 0 : _ribbon.nodeCount - 1;
        SplineNode node = _ribbon.nodes[index];
        Vector3 nodePos = _ribbon.transform.InverseTransformPoint(transform.position);
        node.pos = nodePos;
      }
    }
    public Ribbon ribbon;
    public RibbonRenderer ribbonRenderer;
    public MainColorMaterialModifier mainColor;

    public float appearSpeed = 5;
    public float breakSpeed = 1;
    /// <summary>
    /// For widths, x is used at full stretch and y when slack, because width lerps with 1 - lerp.
    /// Tension, tile length and UV scroll go from x to y as the link stretches.
    /// </summary>
    public Vector2 elasticWidthMinMax = new Vector2(0.2f, 1.5f);
    public Vector2 elasticTensionMinMax = new Vector2(0.1f, 0.4f);
    public Vector2 elasticTileLenMinMax = new Vector2(10, 30);
    public Vector2 elasticUvScrollMinMax = new Vector2(0.24f, 1);
    /// <summary>
    /// Below y the width fades out, reaching zero at x; with defaults, a length of 1.25 gives (1.25
    /// - 0.5) / 1.5 = half width.
    /// </summary>
    public Vector2 elasticStartDistMinMax = new Vector2(0.5f, 2f);
    public float perturbationSpeed = 10;
    /// <summary>
    /// Amplitude in degrees of the tangent wobble in PerturbatedDir mode.
    /// </summary>
    public float perturbationAngle = 15;

    private Transform linkFrom, linkTo;
    private bool attached = false;
    private float visibilityLerp = 0;
    private Coroutine visibilityLerpCoroutine = null;
    public Mode mode;
    public AnimationCurve elasticSmoothLerp;
    Vector2 linkFromPrevPos;
    Vector2 linkFromPos;
    Vector2 linkFromActualVelocity;
    Vector2 linkFromLastMoveDir;
    float linkFromActualSpeed;
    /// <summary>
    /// Phases in radians for the sine and cosine wobble, so the two tangents swing out of step.
    /// </summary>
    float sinOffset = 0;
    float cosOffset = 0;
    /// <summary>
    /// Start tangent kept across frames so it can turn gradually toward the trailing direction;
    /// zero means not yet set.
    /// </summary>
    Vector2 nodeDirFrom;
    /// <summary>
    /// attach may run before Start; hiding then would undo it, so the instant hide happens only for
    /// a link that is still unattached.
    /// </summary>
    protected override void Start() {
      dummy_Start();
      if (attached) {
        return;
      }
      hide(true);
    }
    /// <summary>
    /// _instant skips the fade and sets full visibility at once.
    /// </summary>
    public void attach(Transform _from, Transform _to, bool _instant = false) {
      linkFrom = _from;
      linkTo = _to;
      linkFromPrevPos =  linkFromPos = linkTo.transform.position;
      show(_instant);
    }

    public void detach(bool _instant = false) {
      hide(_instant);
    }

    /// <summary>
    /// Stops any running fade first so two coroutines never push visibilityLerp in opposite
    /// directions; enabling the component lets LateUpdate shape the ribbon during the fade-in.
    /// </summary>
    private void show(bool _instant = false) {
      stopVisibilityCoroutine();
      attached = true;
      enabled = true;
      ribbonRenderer.enabled = true;

      if (_instant) {
        onShowDone();
        return;
      }

      visibilityLerpCoroutine = StartCoroutine(visibileCoroutine(true));
    }
    /// <summary>
    /// The component and renderer stay enabled until the fade-out ends; only onHideDone switches
    /// them off and clears attached.
    /// </summary>
    private void hide(bool _instant = false) {
      stopVisibilityCoroutine();
      if (_instant) {
        onHideDone();
        return;
      }

      visibilityLerpCoroutine = StartCoroutine(visibileCoroutine(false));
    }
    private void stopVisibilityCoroutine() {
      if (visibilityLerpCoroutine != null) {
        StopCoroutine(visibilityLerpCoroutine);
        visibilityLerpCoroutine = null;
      }
    }
    /// <summary>
    /// Starts from the current visibilityLerp, so reversing mid-fade continues from the partial
    /// alpha. With appearSpeed 5, a full fade from 0 takes about 0.2 s.
    /// </summary>
    private IEnumerator visibileCoroutine(bool _visible) {
      bool done = false;
      // Abs keeps the direction set by _visible even if appearSpeed is negative.
      float speed = Mathf.Abs(appearSpeed) * (_visible ? 1 : -1);
      while (!done) {
        visibilityLerp += Time.deltaTime * speed;
        // An overshoot is clamped and ends the loop, and the final value is applied in the same
        // frame without another yield.
        if (visibilityLerp > 1 || visibilityLerp < 0) {
          visibilityLerp = Mathf.Clamp01(visibilityLerp);
          done = true;
        }
        setVisibilityLerp(visibilityLerp);
        if (!done) {
          yield return null;
        }
      }

      // Cleared before the done handlers so a later show or hide does not stop a finished
      // coroutine.
      visibilityLerpCoroutine = null;
      if (_visible) {
        onShowDone();
      } else {
        onHideDone();
      }
    }
    private void onShowDone() {
      setVisibilityLerp(1);
    }
    private void onHideDone() {
      enabled = false;
      ribbonRenderer.enabled = false;
      setVisibilityLerp(0);
      attached = false;
    }
    /// <summary>
    /// Sets the alpha on the color modifier when one is assigned, otherwise passes _lerp into the
    /// ribbon renderer's color.
    /// </summary>
    private void setVisibilityLerp(float _lerp) {
      visibilityLerp = _lerp;
      if (mainColor) {
        mainColor.ANM_alphaColor = _lerp;
      } else {
        ribbonRenderer.color = ribbonRenderer.color.a(_lerp);
      }
    }

    /// <summary>
    /// Runs after Update, so both endpoints have moved for this frame. While time is frozen neither
    /// velocity nor nodes change.
    /// </summary>
    protected override void LateUpdate() {
      dummy_LateUpdate();
      if (Manager.main.isTimeFrozen) {
        return;
      }
      if (!attached) {
        return;
      }

      float dt = Time.deltaTime;

      updateActualVelocity(dt);
      updateNodes(dt);
    }

    /// <summary>
    /// Divisor for the elastic stretch factor; lengths at or above it count as fully stretched.
    /// </summary>
    public float maxLen { get; set; }

    private void updateActualVelocity(float _dt) {
      linkFromActualVelocity = computeActualVelocity(_dt);
      linkFromActualSpeed = linkFromActualVelocity.magnitude;
      // Near standstill the last movement direction is kept, so the trailing tangent does not turn
      // toward noise.
      if (linkFromActualSpeed > 0.001f) {
        linkFromLastMoveDir = linkFromActualVelocity.normalized;
      }
    }
    private Vector2 computeActualVelocity(float _dt) {
      linkFromPrevPos = linkFromPos;
      linkFromPos = linkFrom.position;
      Vector2 diffPos = linkFromPos - linkFromPrevPos;
      // Per-second velocity of the "from" transform since the previous LateUpdate.
      return diffPos / _dt;
    }
    private void updateNodes(float _dt) {
      switch (mode) {
        case Mode.PerturbatedDir:
          updatePerturbatedDir();
          break;
        case Mode.AlongUp:
          updateAlongUp();
          break;
        case Mode.FixedDir:
          updateFixedDir();
          break;
        case Mode.Elastic:
          updateElastic(_dt);
          break;
        case Mode.ElasticBreakable:
          updateElasticBreakable(_dt);
          break;
      }
      // Node edits above take effect only after this rebuild.
      ribbon.forceUpdate();
    }

    public void randomizePerturbation() {
      // Random phases in [0, 2π) so links created together do not wobble in step.
      sinOffset = Mathf.Lerp(0, Mathf.PI * 2f, Random.value);
      cosOffset = Mathf.Lerp(0, Mathf.PI * 2f, Random.value);
    }
    public void randomizePerturbationSpeed(float _min, float _max) {
      perturbationSpeed = Mathf.Lerp(_min, _max, Random.value);
    }
    public void randomizeScrollOffset(float _min, float _max) {
      ribbonRenderer.uvStartOffset = new Vector2(Mathf.Lerp(_min, _max, Random.value), 0);
    }

    private void updatePerturbatedDir() {
      SplineNode from = ribbon.nodes[0];
      Vector2 fromPos = ribbon.transform.InverseTransformPoint(linkFrom.position);
      int lastIndex = ribbon.nodeCount - 1;
      SplineNode to = ribbon.nodes[lastIndex];
      Vector2 toPos = ribbon.transform.InverseTransformPoint(linkTo.position);

      // Points from "to" toward "from". When the two points coincide Normalize leaves a zero
      // vector, and the link falls back to hanging straight down.
      Vector2 dir = fromPos - toPos;
      dir.Normalize();

      if (dir.sqrMagnitude.approx(0, 1e-06f)) {
        updateAlongUp();
        return;
      }

      // Each tangent swings by up to ±perturbationAngle around -dir; with 15 and a sine of 1 the
      // left tangent sits 15° off the line.
      float t = Time.time * perturbationSpeed;
      Angle sinAngle = Angle.fromDegrees(Mathf.Sin(t + sinOffset) * perturbationAngle);
      Angle leftDir = Angle.fromDirection(-dir) + sinAngle;
      Angle cosAngle = Angle.fromDegrees(Mathf.Cos(t + cosOffset) * perturbationAngle);
      Angle rightDir = Angle.fromDirection(-dir) + cosAngle;

      SplineUtility.autoSetup(from, to, fromPos, toPos, leftDir, rightDir);
    }
    private void updateAlongUp() {
      SplineNode from = ribbon.nodes[0];
      Vector3 fromPos = ribbon.transform.InverseTransformPoint(linkFrom.position);
      int lastIndex = ribbon.nodeCount - 1;
      SplineNode to = ribbon.nodes[lastIndex];
      Vector3 toPos = ribbon.transform.InverseTransformPoint(linkTo.position);

      // Both tangents point straight down, which makes the ribbon sag like a hanging cord.
      SplineUtility.autoSetup(from, to, fromPos, toPos, -Vector3.up, -Vector3.up);
    }

    public float elasticLen { get; private set; }
    public Vector2 elasticDir { get; private set; }
    private void updateElastic(float _dt) {
      SplineNode from = ribbon.nodes[0];
      Vector3 fromPos = ribbon.transform.InverseTransformPoint(linkFrom.position);
      int lastIndex = ribbon.nodeCount - 1;
      SplineNode to = ribbon.nodes[lastIndex];
      Vector3 toPos = ribbon.transform.InverseTransformPoint(linkTo.position);

      // World-space unit direction and length; a zero length leaves elasticDir at zero.
      elasticDir = (Vector2)(linkTo.position - linkFrom.position);
      elasticLen = elasticDir.magnitude;
      if (elasticLen > 0) {
        elasticDir /= elasticLen;
      }

      // Stretch factor: with maxLen 10 and length 5 the input is 0.5. If the curve returns it
      // unchanged, defaults give width 0.85, tension 0.25, tile length 20 and UV scroll 0.62.
      float lerp = Mathf.Clamp01(elasticLen / maxLen);
      lerp = elasticSmoothLerp.Evaluate(lerp);
      float width = Mathf.Lerp(elasticWidthMinMax.x, elasticWidthMinMax.y, 1 - lerp);
      // The end tangent turns from straight down toward the link direction as the link stretches.
      Vector2 nodeDirTo = (-Vector2.up).slerp(elasticDir, lerp);
      float tension = Mathf.Lerp(elasticTensionMinMax.x, elasticTensionMinMax.y, lerp);
      float tileLen = Mathf.Lerp(elasticTileLenMinMax.x, elasticTileLenMinMax.y, lerp);
      float uvScroll = Mathf.Lerp(elasticUvScrollMinMax.x, elasticUvScrollMinMax.y, lerp);

      if (elasticLen < elasticStartDistMinMax.y) {
        float lenFactor = Mathf.Clamp01((elasticLen - elasticStartDistMinMax.x) / (elasticStartDistMinMax.y - elasticStartDistMinMax.x));
        width = Mathf.Lerp(0, width, lenFactor);
      }

      ribbonRenderer.uvScroll.x = uvScroll;
      ribbonRenderer.width = width;
      ribbonRenderer.textureRatio = tileLen;

      // The first frame takes the end tangent so the trailing blend has a start value.
      if (nodeDirFrom.sqrMagnitude < 0.001f) {
        nodeDirFrom = nodeDirTo;
      }

      const float catchUpSpeed = 6;
      // Turns the start tangent toward the opposite of the last movement direction by 1.5 × delta
      // × dt. A 90° gap at 60 fps turns it 2.25° in one frame, so the ribbon trails behind the
      // movement.
      if (linkFromLastMoveDir.sqrMagnitude > 0.001f) {
        Angle velAngle = Angle.fromDirection(-linkFromLastMoveDir);
        Angle dirAngleFrom = Angle.fromDirection(nodeDirFrom);
        Angle delta = Angle.getShortestDelta(dirAngleFrom, velAngle);
        dirAngleFrom += delta * _dt * 1.5f;
        nodeDirFrom = dirAngleFrom.toDirection();
      }

      SplineUtility.autoSetup(from, to, fromPos, toPos, nodeDirFrom, nodeDirTo, catchUpSpeed, tension);
    }
    /// <summary>
    /// Same width, tension and UV shaping as updateElastic, but both tangents use nodeDirTo and
    /// there is no catch-up speed, so the ribbon does not trail the movement.
    /// </summary>
    private void updateElasticBreakable(float _dt) {
      SplineNode from = ribbon.nodes[0];
      Vector3 fromPos = ribbon.transform.InverseTransformPoint(linkFrom.position);
      int lastIndex = ribbon.nodeCount - 1;
      SplineNode to = ribbon.nodes[lastIndex];
      Vector3 toPos = ribbon.transform.InverseTransformPoint(linkTo.position);

      elasticDir = (Vector2)(linkTo.position - linkFrom.position);
      elasticLen = elasticDir.magnitude;
      if (elasticLen > 0) {
        elasticDir /= elasticLen;
      }

      float lerp = Mathf.Clamp01(elasticLen / maxLen);
      lerp = elasticSmoothLerp.Evaluate(lerp);
      float width = Mathf.Lerp(elasticWidthMinMax.x, elasticWidthMinMax.y, 1 - lerp);
      Vector2 nodeDirTo = (-Vector2.up).slerp(elasticDir, lerp);
      float tension = Mathf.Lerp(elasticTensionMinMax.x, elasticTensionMinMax.y, lerp);
      float tileLen = Mathf.Lerp(elasticTileLenMinMax.x, elasticTileLenMinMax.y, lerp);
      float uvScroll = Mathf.Lerp(elasticUvScrollMinMax.x, elasticUvScrollMinMax.y, lerp);

      if (elasticLen < elasticStartDistMinMax.y) {
        float lenFactor = Mathf.Clamp01((elasticLen - elasticStartDistMinMax.x) / (elasticStartDistMinMax.y - elasticStartDistMinMax.x));
        width = Mathf.Lerp(0, width, lenFactor);
      }

      ribbonRenderer.uvScroll.x = uvScroll;
      ribbonRenderer.width = width;
      ribbonRenderer.textureRatio = tileLen;

      SplineUtility.autoSetup(from, to, fromPos, toPos, nodeDirTo, nodeDirTo, tension);

    }

    /// <summary>
    /// Moves only the end positions and leaves both tangents as they were.
    /// </summary>
    private void updateFixedDir() {
      SplineNode from = ribbon.nodes[0];
      Vector3 fromPos = ribbon.transform.InverseTransformPoint(linkFrom.position);
      from.pos = fromPos;
      int lastIndex = ribbon.nodeCount - 1;
      SplineNode to = ribbon.nodes[lastIndex];
      Vector3 toPos = ribbon.transform.InverseTransformPoint(linkTo.position);
      to.pos = toPos;
    }
  }
}
