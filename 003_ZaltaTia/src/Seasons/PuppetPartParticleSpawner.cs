using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Starts and stops together the particle systems under a puppet part.
    /// </summary>
    public abstract class PuppetPartParticleSpawner : BaseMonoBehaviour
    {
        private ParticleSystem[] m_particles;

        /// <summary>
        /// Looked up on first use, since the player may play this before its Awake has run.
        /// </summary>
        private ParticleSystem[] particles { get { return m_particles ?? (m_particles = GetComponentsInChildren<ParticleSystem>(true)); } }

        public void play()
        {
            foreach (var particle in particles)
                particle.Play();
        }

        public void stop()
        {
            foreach (var particle in particles)
                particle.Stop();
        }

        /// <summary>
        /// Removes the particles already emitted, as after a teleport; playing systems go on.
        /// </summary>
        public void reset()
        {
            foreach (var particle in particles)
                particle.Clear();
        }
    }
}
