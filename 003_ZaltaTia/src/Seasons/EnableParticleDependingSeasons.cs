/*
 * Turns particle emission on or off depending on whether the season is in enableMask. Registers
 * for editor instant changes and runtime transition starts, applying the current season on enable.
 * When emission is turned off, particles still alive are kept, but their lifetimes are capped so
 * they fade out in step with the season transition.
 */
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons {
	public abstract class EnableParticleDependingSeasons 
		: BaseMonoBehaviour, 
		  ISeasonTransitionStartListener,
		  IEditorSeasonInstantChangeListener {

		public SeasonMask enableMask;
		public ParticleSystem[] particleSystemList;
        public float lifeSeasonTransitionTimeFactor = 2f;

		protected override void OnEnable() {
			base.OnEnable();
			registerCalback();
			apply(Manager.seasons.season);
		}

		protected override void OnDisable() {
			base.OnDisable();
			unregisterCallback();
		}

		private void registerCalback() {
			Manager.seasons.register(this as IEditorSeasonInstantChangeListener);
			Manager.seasons.register(this as ISeasonTransitionStartListener);
		}

		private void unregisterCallback() {
			Manager.seasons.unregister(this as IEditorSeasonInstantChangeListener);
			Manager.seasons.unregister(this as ISeasonTransitionStartListener);
		}

		void IEditorSeasonInstantChangeListener.onEditorSeasonInstantChange(Season _season) {
			apply(_season);
		}

		void ISeasonTransitionStartListener.onSeasonTransitionStart(Season _from, Season _to) {
			// Transition starts are ignored outside play mode, so in the editor only editor
			// instant changes drive this.
			if (!Application.isPlaying) { return; }
			apply(_to);
		}
        
        /// <summary>
        /// Static scratch buffer shared by all instances, passed to grow with the live particle
        /// count before being read into.
        /// </summary>
        private static ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1000];

		private void apply(Season _season) {
			bool enable = enableMask.hasFlag(_season);
			for (int i = 0; i < particleSystemList.Length; ++i) {
				var particleSystem = particleSystemList[i];
				// Only systems whose emission state differs are changed, so repeating the same
				// season leaves running systems untouched.
				if (enable != particleSystem.emission.enabled) {
					particleSystem.enableEmission(enable);
					particleSystem.playOnAwake = false;
					if (enable) {
						if (!particleSystem.isPlaying) {
							particleSystem.Play();
                        }
                    } else {
                        if (particleSystem.gameObject.activeSelf && particleSystem.particleCount > 0) {
                            ArrayExtensions.grow(ref particles, particleSystem.particleCount);
                            var num = particleSystem.GetParticles(particles);
                            // With a transitionTime of 3 and the default factor of 2, max is 6: a
                            // particle with lifetime 10 becomes 6, while one at 4 keeps 4.
                            float max = Manager.seasons.transitionTime*lifeSeasonTransitionTimeFactor;
                            for (int j=0; j<num; ++j)
                            {
                                var p = particles[j];
                                p.lifetime = Mathf.Min(p.lifetime, max);
                                // Particle is a struct, so the capped copy must be written back
                                // into the buffer.
                                particles[j] = p;
                            }
                            particleSystem.SetParticles(particles,num);
                        }
					}
				}
			}
		}
	}
}
