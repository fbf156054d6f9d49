/*
 * Runs a one-shot particle feedback over every child ParticleSystem. Awake gathers, stops and
 * clears them, and Start plays them. Until stop() the object may emit bursts as it moves;
 * otherwise Update destroys it once all systems die. stop() halts emission, may reparent and
 * shortens particles per limitLifetimeModeOnStop, while the handle* overrides adapt size,
 * position, mesh and facing to the spawning emitter.
 */
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons {
public abstract class FeedbackParticle : FeedbackPrefab, IEventListener<FeedbackCollisionPlaneEvent> {
	/// <summary>
	/// Systems whose start lifetime reaches this value do not keep the object alive in
	/// checkAutoDestroy.
	/// </summary>
	public const float infiniteLifeTime = 100000;

	public bool forceLocalSimulationSpace = true;
	public bool useSpeed;
	[DependsOn("useSpeed", DependsOnAttribute.Mode.disableIfFalse)]
	public Vector2 minMaxSpeedScaleRange;
	[DependsOn("useSpeed", DependsOnAttribute.Mode.disableIfFalse)]
	public Vector2 minMaxSpeedRange;

	public bool allowLoop;
	public bool detachOnStop = false;

	public LimitLifetimeModeOnStop limitLifetimeModeOnStop;
	public bool fitEmitterShape;
	public FitEmitterShapeModeMask fitEmitterMode;

	public StimEmitter stim;

	public bool burstOnDistanceUntilStop = false;
	[DependsOn("burstOnDistanceUntilStop", DependsOnAttribute.Mode.disableIfFalse)]
	public float burstDist = 0.1f;
	[DependsOn("burstOnDistanceUntilStop", DependsOnAttribute.Mode.disableIfFalse)]
	public int burstParticleCount = 30;

	private Vector2 lastBurstPos;

	private ParticleSystem[] particles;

	private bool stopped;

	public override void stop() {
		this.stopped = true;

		if(particles.isNullOrEmpty() || !this.transform) {
			return;
		}

		foreach(var particle in particles) {
			particle.Stop();
		}

		if(this.detachOnStop) {
			// Reparents under the nearest RenderSlicePage ancestor so the particles stop following
			// the previous parent; with no such ancestor the hierarchy is left alone.
			var parentRenderSlicePage = this.getComponentInAncestors<RenderSlicePage>();
			if(parentRenderSlicePage) {
				transform.parent = parentRenderSlicePage.transform;
			}
		}
		applyLifetimeModeOnStop();
	}

	/// <summary>
	/// checkAutoDestroy passes true so any system still running is also stopped, since that path
	/// repeats every frame after stop().
	/// </summary>
	private void applyLifetimeModeOnStop(bool _checkStopped = false) {
		if(this.limitLifetimeModeOnStop == LimitLifetimeModeOnStop.None) {
			return;
		}

		switch(limitLifetimeModeOnStop) {
			case LimitLifetimeModeOnStop.DisableEmission:
				foreach(var particle in particles) {
					particle.enableEmission(false);
					if(_checkStopped && !particle.isStopped) {
						particle.Stop();
					}
				}
				break;
			case LimitLifetimeModeOnStop.DisableLoop:
				foreach(var particle in particles) {
					particle.loop = false;
					if(_checkStopped && !particle.isStopped) {
						particle.Stop();
					}
				}
				break;
			case LimitLifetimeModeOnStop.ReduceLifetime:
				foreach(var particle in particles) {
					// particlesHelper is shared by all instances and only grows, to the largest
					// particle count seen.
					if(particle.particleCount > particlesHelper.Length) {
						System.Array.Resize(ref particlesHelper, particle.particleCount);
					}
					var count = particle.GetParticles(particlesHelper);
					for(var i = 0; i < count; i++) {
						var pa = particlesHelper[i];
						// Cuts each particle's lifetime value to a tenth, e.g. 3 s becomes 0.3 s.
						pa.lifetime = pa.lifetime * 0.1f;
						particlesHelper[i] = pa;
					}
					particle.SetParticles(particlesHelper , count);
					if(_checkStopped && !particle.isStopped) {
						particle.Stop();
					}
				}
				break;
		}
	}

	private static ParticleSystem.Particle[] particlesHelper = new ParticleSystem.Particle[1000];

	[System.Flags]
	public enum FitEmitterShapeModeMask {
		/// <summary>
		/// Bit positions follow FitEmitterShapeMode values: hasFlag shifts 1 by the mode, so mode 0
		/// tests bit 1 and mode 1 tests bit 2.
		/// </summary>
		EvaluateBoundingRect = 1 << 0,
		SetMeshEmitterOnCompatibleEmitter = 1 << 1
	}

	public enum FitEmitterShapeMode : int {
		EvaluateBoundingRectOnCompatibleEmitter = 0,
		SetMeshEmitterOnCompatibleEmitter = 1,
	}

	public enum LimitLifetimeModeOnStop {
		None,
		DisableEmission,
		DisableLoop,
		ReduceLifetime
	}

	protected override void Awake() {

		base.dummy_Awake();

		this.particles = this.GetComponentsInChildren<ParticleSystem>();
		foreach(var particle in this.particles) {
			if(!this.allowLoop) {
				// A looping system stays alive while playing and would hold off auto-destroy, so
				// looping is off unless allowed.
				particle.loop = false;
			}
			if(this.forceLocalSimulationSpace) {
				particle.simulationSpace = ParticleSystemSimulationSpace.Local;
			}
			particle.Stop();
			particle.Clear();
		}
	}

	protected override void Start() {
		base.dummy_Start();
		// Under InstantInit an optional FeedbackParticleInstantPlayModifier takes over playing;
		// without one, or without that context, all systems simply Play.
		if(this.feedbackController && this.feedbackController.hasContext(FeedbackController.Context.InstantInit)) {
			//to avoid artifacts when using match framerate
			var instantPlayModifier = this.GetComponent<FeedbackParticleInstantPlayModifier>();
			if(instantPlayModifier) {
				instantPlayModifier.apply();
			} else {
				this.playAllParticles();
			}
		} else {
			this.playAllParticles();
		}

		if(this.stim) {
			this.stim.sender = this.owner;
		}
	}
	private void playAllParticles() {
		foreach(var particle in this.particles) {
			particle.Play();
		}
	}

	protected override void Update() {
		base.dummy_Update();
		if(this.burstOnDistanceUntilStop && !this.stopped) {
			var pos = this.transform.position2d();
			var sqDist = Vector2.SqrMagnitude(this.lastBurstPos - pos);
			// Compares squared distances: with burstDist 0.1, a move of more than 0.1 units (0.01
			// squared) emits burstParticleCount on every system.
			if(sqDist > this.burstDist * this.burstDist) {
				this.lastBurstPos = pos;
				foreach(var particle in this.particles) {
					particle.Emit(this.burstParticleCount);
				}
			}
		} else {
			// Without distance bursts this runs every frame, not only after stop(), so systems
			// that finish on their own destroy the object.
			this.checkAutoDestroy();
		}
	}

	private void checkAutoDestroy() {
		foreach(var particle in this.particles) {
			if(this.stopped) {
				this.applyLifetimeModeOnStop(_checkStopped: true);
			}

			// One live system with finite start lifetime keeps the object; a system at 100000 or
			// more is ignored even if alive.
			if(particle.IsAlive(false) && particle.startLifetime < infiniteLifeTime) {
				return;
			}
		}

		Object.Destroy(this.gameObject);
	}

    public override void handleShapeEmitter(IFeedbackShapeEmitter _shapeEmitter) {
		if(!this.fitEmitterShape) {
			return;
		}

		if(!this.fitEmitterMode.hasAnyFlag()) {
			return;
		}

		if(this.fitEmitterMode.hasFlag(FitEmitterShapeMode.EvaluateBoundingRectOnCompatibleEmitter)) {
			var boundingRect = _shapeEmitter.evaluateBoundingRect();
			switch(_shapeEmitter.shape) {
				case FeedbackShapeEmitterData.Type.Rect:
				case FeedbackShapeEmitterData.Type.Circle: {
					var size = boundingRect.size;
					// Uses the longer side: a 2 by 0.5 rect gives factor 2, doubling start size
					// and local scale of each system.
					var factor = Mathf.Max(size.x, size.y);
					foreach(var particle in this.particles) {
						var spawnScale = particle.startSize;
						var transformScale = particle.transform.localScale2d();
						spawnScale = spawnScale * factor;
						transformScale = transformScale * factor;
						particle.startSize = spawnScale;
						particle.transform.localScale2d(transformScale);
					}
				} break;
				case FeedbackShapeEmitterData.Type.Spline: {
					var size = boundingRect.size;
					var factor = Mathf.Max(size.x, size.y);
					foreach(var particle in this.particles) {
						var transformScale = particle.transform.localScale2d();
						transformScale = transformScale * factor;
						particle.transform.localScale2d(transformScale);
					}
				} break;
			}
			switch(_shapeEmitter.shape) {
				case FeedbackShapeEmitterData.Type.Spline:
					// Spline feedback is also recentred: the local offset is the bounding rect
					// centre minus the emitter's position.
					this.transform.localPosition2d(boundingRect.center - _shapeEmitter.transform.position2d());
					break;
			}
		}
		switch(_shapeEmitter.shape) {
			case FeedbackShapeEmitterData.Type.Mesh:
				if(this.fitEmitterMode.hasFlag(FitEmitterShapeMode.SetMeshEmitterOnCompatibleEmitter)) {
					// With no user data the mesh is null and the position comes from this object's
					// own transform.
					var data = (FeedbackShapeEmitterMeshUserData)_shapeEmitter.userData;
					var mesh = data ? data.emitterMesh : null;
					var meshTransform = data ? data.emitterMeshTransform : this.transform;
					foreach(var particle in this.particles) {
						var shapeModule = particle.shape;
						if(shapeModule.shapeType == ParticleSystemShapeType.Mesh) {
							shapeModule.mesh = mesh;
							particle.transform.position2d(meshTransform.transform.position2d());
						}
					}
				}
				break;
		}
    }

	public override void handleFacing(bool _facing) {
		if(_facing) {
			return;
		}
		foreach(var particle in this.particles) {
			var rot = particle.transform.localRotation.eulerAngles;
			// When not facing, each system turns 180 degrees around its local y axis.
			rot.y = rot.y + 180;
			particle.transform.localRotation = Quaternion.Euler(rot);
		}
	}
	public override void handleOrientation(Vector3 _up) {
		this.transform.up = _up;
	}

    public override void handleSpeed(float _speed) {
		if(!this.useSpeed) {
			return;
		}
		// Speed range (0, 10) and scale range (1, 3) turn speed 5 into 0.5 and size 2; speed 20
		// clamps to size 3. The range ends must differ.
		var normalized = (Mathf.Clamp(_speed, this.minMaxSpeedRange.x, this.minMaxSpeedRange.y) - this.minMaxSpeedRange.x) / (this.minMaxSpeedRange.y - this.minMaxSpeedRange.x);
		var scale = Mathf.Lerp(this.minMaxSpeedScaleRange.x, this.minMaxSpeedScaleRange.y, normalized);
		foreach(var particle in this.particles) {
			particle.startSize = scale;
		}
    }

    void IEventListener<FeedbackCollisionPlaneEvent>.onEvent(FeedbackCollisionPlaneEvent _event) {
		foreach(var particle in this.particles) {
			var module = particle.collision;
			if(module.enabled) {
				module.SetPlane(0, _event.collisionPlane);
			}
		}
    }
}

public static class FitEmitterShapeModeMaskExtensions {
	public static bool hasFlag(this FeedbackParticle.FitEmitterShapeModeMask _this, FeedbackParticle.FitEmitterShapeMode _flag) {
		return BitMaskUtility.hasFlag((int)_this, 1 << (int)_flag);
	}
	public static bool hasAnyFlag(this FeedbackParticle.FitEmitterShapeModeMask _this) {
		return BitMaskUtility.hasAnyFlag((int)_this);
	}
}
}
