/*
 * Plays a chain of ice and dirt explosions along a spline, then disables the water level. Evenly
 * spaced world-space points are computed on the trimmed part of the spline. startExplosion finds
 * the point nearest the trigger position, and Update fires that point first, then spreads outward
 * one step per delay on both sides until every point has fired.
 */
using UnityEngine;

using Swing.Geometry;
using ZaltaTia;
using Math2d = Swing.Math2d;
using System.Collections.Generic;
using Swing;

namespace ZaltaTia.Seasons
{

public abstract class WaterBodyExplodeSequence : BaseMonoBehaviour
{
    enum States
    {
        Idle,
        Exploding,
        Exploded
    }

    [UnityEngine.SerializeField] private Transform waterLevelRoot = null;
    public int nbExplosionPoints = 3;
    public float delayBetweenExplosions = 0.2f;
    public Spline spline;
    [Range(0f, 0.5f)]
    public float leftOffset;
    [Range(0f, 0.5f)]
    public float rightOffset;
    public Vector3 dirtExplosionOffset;

    public FeedbackPlayer feedbackPlayer;

    /// <summary>
    /// Spline distance between neighbouring points; it is also used to map a distance back to an
    /// index.
    /// </summary>
    float pointsStep = 0;
    int closestPointIndex = 0;
    int currentIndexOffset = 0;
    float explosionTimer = 0;
    int nbExplosion = 0;
    List<Vector3> explosionPoints;
    /// <summary>
    /// OnEnable sets Idle directly; Update then builds the points lazily if they are still missing.
    /// </summary>
    States current = States.Idle;
    Vector3 triggerPoint;

    void goToState(States _state)
    {
        if (current == _state) return;
        current = _state;

        switch (current)
        {
            case States.Idle:
                computeExplosionPoints();
                break;

            case States.Exploding:
                closestPointIndex = getClosestExplosionPoint(triggerPoint);
                currentIndexOffset = 0;
                explosionTimer = 0;
                nbExplosion = 0;
                break;

            case States.Exploded:
                waterLevelRoot.gameObject.SetActive(false);
                break;
        }
    }

    #region Unity

    protected override void OnEnable()
    {
        base.OnEnable();
        current = States.Idle;
    }

    #endregion



    public void startExplosion(Vector3 _triggerPoint)
    {
        triggerPoint = _triggerPoint;
        goToState(States.Exploding);
    }

    private void computeExplosionPoints()
    {
        explosionPoints = new List<Vector3>();

        // Determine portion of the body to explode
        float length = spline.totalLength * (1 - (leftOffset + rightOffset));

        // The points split the trimmed length into nbExplosionPoints − 1 gaps. For example, with
        // total 10, leftOffset 0.1, rightOffset 0.2 and 3 points: length 7, step 3.5, and points
        // at distances 1, 4.5 and 8.
        pointsStep = length / (nbExplosionPoints - 1);

        for (int i = 0; i < nbExplosionPoints - 1; i++)
        {
            // Converted to world space once, so the points stay where the spline was when they
            // were computed.
            explosionPoints.Add(spline.transform.TransformPoint(spline.getPosAtDistance(leftOffset * spline.totalLength + i * pointsStep)));
        }
        // The last point is placed from rightOffset directly rather than by stepping.
        explosionPoints.Add(spline.transform.TransformPoint(spline.getPosAtDistance((1 - rightOffset) * spline.totalLength)));


    }

    private int getClosestExplosionPoint(Vector3 _pos)
    {
        Math2d.ClosestPointToPolyLineResult cPResult = spline.getClosestPoint(spline.transform.InverseTransformPoint(_pos));

        // Distance along the spline of the closest point, shifted so that 0 is the first explosion
        // point.
        float currentLength = spline.getDistanceAtEdgeT(cPResult.index, cPResult.edgeT);

        currentLength -= leftOffset * spline.totalLength;

        // Rounded to the nearest point and clamped. With the example above, distance 5 gives (5 −
        // 1) / 3.5 ≈ 1.14, which is index 1.
        return Mathf.Clamp(Mathf.RoundToInt(currentLength / pointsStep), 0, explosionPoints.Count - 1);
    }

    protected override void Update()
    {
        base.Update();

        if (explosionPoints == null)
            computeExplosionPoints();

        switch (current)
        {
            case States.Exploding:

                // Waits out the delay between waves; the first wave fires on the first Exploding
                // update because entering that state zeroes the timer.
                if (explosionTimer > 0)
                {
                    explosionTimer -= Time.deltaTime;
                    return;
                }

                // Wave 0 fires only the closest point; each later wave fires the point at that
                // offset on each side, where one exists.
                if (currentIndexOffset == 0)
                {
                    spawnIceExplosion(explosionPoints[closestPointIndex]);
                    spawnDirtExplosion(explosionPoints[closestPointIndex]);
                    nbExplosion++;
                }
                else 
                {
                    //Left side
                    if (closestPointIndex - currentIndexOffset >= 0)
                    {
                        spawnIceExplosion(explosionPoints[closestPointIndex - currentIndexOffset]);
                        spawnDirtExplosion(explosionPoints[closestPointIndex - currentIndexOffset]);
                        nbExplosion++;
                    }
                    //Right side
                    if (closestPointIndex + currentIndexOffset < explosionPoints.Count)
                    { 
                        spawnIceExplosion(explosionPoints[closestPointIndex + currentIndexOffset]);
                        spawnDirtExplosion(explosionPoints[closestPointIndex + currentIndexOffset]);
                        nbExplosion++;
                    }

                    // Explosion end
                    if(nbExplosion == explosionPoints.Count)
                    {
                        // The sequence ends once the number of fired points equals the point
                        // count; with 3 points and index 1, wave 1 fires points 0 and 2 and ends
                        // it.
                        goToState(States.Exploded);
                        return;
                    }
                }

                explosionTimer = delayBetweenExplosions;
                currentIndexOffset++;
                break;
        }
    }

    private void spawnIceExplosion(Vector3 _pos)
    {
        feedbackPlayer.play(Feedback.bank.waterbody.iceExplosion, _pos);
    }

    private void spawnDirtExplosion(Vector3 _pos)
    {
        feedbackPlayer.play(Feedback.bank.waterbody.dirtExplosion, _pos);
    }
}

} // namespace ZaltaTia.Seasons
