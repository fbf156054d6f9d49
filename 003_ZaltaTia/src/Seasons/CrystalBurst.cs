/*
 * A feedback prefab that plays a burst of one-shot particles and whirling ribbon trails, then
 * removes itself. Start tints the trails with the owning crystal's target colour, or with
 * mainColor for any other owner. Update advances every trail and destroys the game object once all
 * trails are done and no particle system is still playing.
 */
using System;
using UnityEngine;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
    using RibbonRenderer = Swing.Geometry.RibbonRenderer;

    public abstract class CrystalBurst : FeedbackPrefab
    {
        public Color mainColor = Color.white;
        public ParticleSystem[] particles;
        public WhirlTrail[] whirlTrails;
        public StimEmitter stim;
        protected override void Start()
        {
            base.Start();

            // The stim is sent as if it came from the owner, not from the burst.
            if (stim)
                stim.sender = owner;

            Color color = owner is Crystal ? ((Crystal)owner).tint.colors.target : mainColor;

            // Looping is turned off so each particle system finishes and the destroy check in
            // Update can pass.
            foreach (ParticleSystem ps in particles)
                ps.loop = false;

            foreach (WhirlTrail wt in whirlTrails)
                wt.init(color);
        }

        protected override void Update()
        {
            base.Update();
            foreach (WhirlTrail wt in whirlTrails)
                wt.update();
            if (whirlTrails.all((WhirlTrail w) => { return w.done; }))
            {
                if (!particles.exists((ParticleSystem p) => { return p.isPlaying; }))
                    Destroy(gameObject);
            }
        }

        [Serializable]
        public class WhirlTrail
        {
            public float time;
            public RibbonRenderer ribbon;
            public Vector2 startEndUvOffset;

            float timeLeft;
            public bool done { get; private set; }
            public void init(Color _color)
            {
                timeLeft = time;
                done = false;
                ribbon.uvStartOffset.x = startEndUvOffset.x;
                ribbon.color = _color.a(1);
            }
            public void update()
            {
                if (done)
                    return;
                timeLeft -= Time.deltaTime;
                if (timeLeft < 0)
                {
                    done = true;
                    timeLeft = 0;
                }
                // The ribbon's UV start offset slides from startEndUvOffset.x to
                // startEndUvOffset.y over time seconds. A time of zero or less jumps straight to y
                // and marks the trail done on its first update.
                ribbon.uvStartOffset.x = Mathf.Lerp(startEndUvOffset.x, startEndUvOffset.y, 1 - (time > 0 ? timeLeft / time : 0));
            }
        }
    }
}
