/*
 * Plays a season transition in which a mask sweeps upward across an enlarged background and then
 * removes itself. Start shows both roots and puts the mask at the bottom of the HUD view. Each
 * Update moves the mask by elapsed time over duration. Past the duration, Update hides the roots
 * and destroys the object on the next frame.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
public abstract class SeasonTransitionFeedback : FeedbackPrefab
{
    public abstract float getDuration();
}


public abstract class FeedbackWormholeMapTransition : SeasonTransitionFeedback
{
    public float        duration = 0.2f;

    public Transform    backgroundRoot;
    public Transform    movingMaskRoot;

    public MeshRenderer backgroundRenderer;
    
    private float       elapsedTime = 0f;
    private bool        doAutoDestroy = false;
    private Vector3     fromPos;
    private Vector3     toPos;
       
    protected override void Start()
    {
        dummy_Start();
        startTransition();
    }

    private void startTransition()
    {
        backgroundRoot.gameObject.SetActive(true);
        backgroundRoot.transform.localScale = new Vector3(1000f, 1000f, 1f);

        movingMaskRoot.gameObject.SetActive(true);
        movingMaskRoot.transform.localScale = new Vector3(1000f, 1000f, 1f);

        float orthoSize = Manager.data.render.cameraHudOrthoSize;
        // The sweep spans the HUD view from one half-height below the origin to one above, so with
        // orthoSize 5 the mask goes from y -5 to y 5.
        fromPos = new Vector3(0, -orthoSize, 0);
        toPos = new Vector3(0, orthoSize, 0);
        transform.position = Vector3.zero;
        updateMask(0);
    }

    private void endTransition()
    {
        backgroundRoot.gameObject.SetActive(false);
        movingMaskRoot.gameObject.SetActive(false);
    }

    protected override void Update()
    {
        dummy_Update();

        if (!Application.isPlaying)
            return;

        if (doAutoDestroy)
            destroy();
        else
        {
            elapsedTime += Time.deltaTime;
            // Clamping holds the cursor at 1: with duration 0.2, a frame reaching 0.23 puts the
            // mask at toPos, hides the roots and leaves destroy for the next Update.
            if (elapsedTime > getDuration())
            {
                elapsedTime = getDuration();
                endTransition();
                doAutoDestroy = true;
            }

            updateMask(elapsedTime / getDuration());
        }
    }

    private void updateMask(float _cursor)
    {
        movingMaskRoot.transform.position = Vector3.Lerp(fromPos, toPos, _cursor);
    }


    public override float getDuration()
    {
        return duration;
    }
}
}
