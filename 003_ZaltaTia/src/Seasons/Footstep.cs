/*
 * Caps how many footsteps exist at once. A queue shared by all Footstep instances holds at most
 * maxCount of them, and a new one stops the oldest before it joins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Swing;

namespace ZaltaTia.Seasons
{
public abstract class Footstep : FeedbackPrefab
{
    static Queue<Footstep>      footsteps = new Queue<Footstep>(maxCount);

    const int                   maxCount = 10;
    public bool                 autoDestroyOnSeasonChange = false;
    public Vector3              offset;
    bool inQueue = false;


    protected override void Start()
    {
        dummy_Start();

        if (footsteps.Count >= maxCount)
        {
            // dequeue returns the footstep it removed, so the oldest entry from Peek is taken out
            // and then stopped.
            var oldest = footsteps.Peek().dequeue();
            oldest.stop();
        }

        enqueue();
    }

    protected override void OnDestroy()
    {
        dummy_OnDestroy();
        dequeue();
    }

    protected override void Update()
    {
        dummy_Update();

        if (autoDestroyOnSeasonChange && Manager.seasons.isTransitioning)
            stop();
    }

    public override void stop()
    {
        base.stop();
        dequeue();
    }

    private void enqueue()
    {
        if (inQueue)
            return;

        inQueue = true;
        footsteps.Enqueue(this);
    }

    private Footstep dequeue()
    {
        if (!inQueue)
            return null;

        inQueue = false;
        int count = footsteps.Count;
        // This rotates the whole queue once and drops only this entry, so the others keep their
        // order; inQueue keeps stop and OnDestroy from doing this twice.
        for (int i = 0; i < count; i++)
        {
            var footstep = footsteps.Dequeue();
            if (!ReferenceEquals(footstep, this))
                footsteps.Enqueue(footstep);
        }
        return this;
    }
}
}
