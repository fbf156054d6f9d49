// Stand-in for the Unity engine's particle system: a plain component that keeps its play state, settings and the particles set on it; nothing is simulated, emitted or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }
    public enum ParticleSystemShapeType { Sphere = 0, Mesh = 6 }
    public enum ParticleSystemMeshShapeType { Vertex = 0, Edge = 1, Triangle = 2 }

    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float lifetime { get; set; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem _system) { system = _system; }
            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem _system) { system = _system; }
            public ParticleSystemShapeType shapeType { get { return system.shapeType; } set { system.shapeType = value; } }
            public Mesh mesh { get { return system.shapeMesh; } set { system.shapeMesh = value; } }
            public ParticleSystemMeshShapeType meshShapeType { get { return system.meshShapeType; } set { system.meshShapeType = value; } }
        }

        public struct CollisionModule
        {
            private readonly ParticleSystem system;
            internal CollisionModule(ParticleSystem _system) { system = _system; }
            public bool enabled { get { return system.collisionEnabled; } set { system.collisionEnabled = value; } }
            public void SetPlane(int index, Transform transform) { system.collisionPlanes[index] = transform; }
        }

        private readonly List<Particle> particles = new List<Particle>();
        private readonly Dictionary<int, Transform> collisionPlanes = new Dictionary<int, Transform>();
        private bool emissionEnabled = true;
        private bool collisionEnabled;
        private ParticleSystemShapeType shapeType;
        private Mesh shapeMesh;
        private ParticleSystemMeshShapeType meshShapeType;

        public bool isPlaying { get; private set; }
        public bool isStopped { get; private set; } = true;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public int maxParticles { get; set; } = 1000;
        public float startDelay { get; set; }
        public float startLifetime { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public ParticleSystemSimulationSpace simulationSpace { get; set; }
        public int particleCount { get { return particles.Count; } }

        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public CollisionModule collision { get { return new CollisionModule(this); } }

        /// <summary>
        /// Only sets the play flags. withChildren is ignored, unlike Unity, which also plays child
        /// systems.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            isPlaying = true;
            isStopped = false;
        }

        public void Stop(bool withChildren = true)
        {
            isPlaying = false;
            isStopped = true;
        }

        public void Clear(bool withChildren = true) { particles.Clear(); }
        public void Simulate(float t) { }
        /// <summary>
        /// Adds no particles, so particleCount stays the same, unlike Unity, which emits count
        /// particles at once.
        /// </summary>
        public void Emit(int count) { }
        public bool IsAlive(bool withChildren = true) { return isPlaying || particles.Count > 0; }

        public int GetParticles(Particle[] particles)
        {
            int count = System.Math.Min(particles.Length, this.particles.Count);
            this.particles.CopyTo(0, particles, 0, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            this.particles.Clear();
            for (int i = 0; i < size; i++) this.particles.Add(particles[i]);
        }
    }
}
