/*
 * Emits particles from the surface of a spline mesh. A component implementing ISplineMeshComponent
 * is stored as a BaseMonoBehaviour reference and cast on access. Start points the particle
 * system's shape module at that component's first mesh. reset repeats that step and restarts
 * emission.
 */
using UnityEngine;
using ZaltaTia;

namespace Swing.Geometry {
    public abstract class SplineParticleSystem : SplineComponent {
        
        [Label("Spline Mesh")]
        [Interface(typeof(ISplineMeshComponent), ObjectRefType.Asset)]
        [SerializeField]
        private BaseMonoBehaviour splineMeshRef;
        /// <summary>
        /// The cast throws if the referenced component does not implement ISplineMeshComponent.
        /// </summary>
        public ISplineMeshComponent splineMesh { get { return (ISplineMeshComponent) splineMeshRef; } }
        
        [FieldButton("setParticleSystemMesh", "Set Mesh")]
        public ParticleSystem particleSystem;
        
        [Header("Density")]
        public bool useDensity = true;
        [DependsOn("useDensity")]
        public float emissionDensity = 1f;
        
        
        protected override void Start() {
            base.dummy_Start();
            setupParticleSystemShapeModule();
        }

        /// <summary>
        /// Reads the mesh at index 0 each time, so a mesh rebuilt since Start is picked up on the
        /// next reset.
        /// </summary>
        private void setupParticleSystemShapeModule() {
            var splineMesh = this.splineMesh.getMesh(0);
            var shape = particleSystem.shape;
            shape.shapeType = ParticleSystemShapeType.Mesh;
            shape.mesh = splineMesh;
        }
        
        /// <summary>
        /// Clears live particles and can pre-simulate so the effect appears already running. Zero
        /// or a negative time skips simulation and plays from empty.
        /// </summary>
        public void reset(float _simulateTime = 0f) {
            setupParticleSystemShapeModule();
            particleSystem.Clear();
            if (_simulateTime > 0) {
                particleSystem.Simulate(_simulateTime);
            }
            particleSystem.Play();
        }
    }
}
