/*
 * Plays a season-transition effect. It moves a ribbon attach point, and the particles and trails
 * under it, along the ribbon for duration seconds. Meanwhile a background that follows the camera
 * fades from black to white. Start places the ribbon, restarts the particles and resets the
 * trails, and Update feeds the normalized time to updatePositionAndColor. After the end, the
 * visual particles stop, the masks and background are deactivated, and the object destroys itself
 * once no visual particle is alive.
 */
using System;
using ZaltaTia;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Swing.Geometry;

namespace ZaltaTia.Seasons {
public abstract class FeedbackSeasonTransition : SeasonTransitionFeedback {
	public float duration = 1f;
	public bool destroyAfterAllParticleEnd = true;
	public RibbonAttachPoint attachPoint;
	public AnimationCurve cursorProgression;
	[Range(0f, 1f)]
	public float fadeToWhiteStartFactor = 0.5f;
	public Transform backgroundRoot;
	public MeshRenderer backgroundRenderer;

	private SwingMaterialPropertyBlock backgroundPropertyBlock;

	private float elapsedTime = 0f;

	private bool doAutoDestroy;

	protected override void OnEnable() {
		base.dummy_OnEnable();
		this.buildLists();
	}

	protected override void Start() {
		base.dummy_Start();
		if(this.owner) {
			// The ribbon moves to the owner before anything is placed on it.
			this.attachPoint.ribbon.transform.position = this.owner.transform.position;
		}
		// A trail time of 0 keeps the trails from drawing the jump to the start, and after 0.05
		// seconds the coroutine sets the time to 0.5.
		this.reinitTrail(0f);
		this.updatePositionAndColor(0f);

		this.reinitParticleSystem();
		this.StartCoroutine(this.reinitTrailEndOfFrame(0.5f));
	}

	protected override void OnDisable() {
		base.dummy_OnDisable();
	}

	private readonly List<ParticleSystem> maskParticles = new List<ParticleSystem>();
	private readonly List<ParticleSystem> visualParticles = new List<ParticleSystem>();
	private readonly List<TrailRenderer> trailRenderers = new List<TrailRenderer>();
	private void buildLists() {
		var childParticleSystems = this.attachPoint.getComponentsInChildren<ParticleSystem>(true);
		this.maskParticles.Clear();
		this.visualParticles.Clear();
		foreach(var particle in childParticleSystems) {
			// A child with a RenderMask counts as a mask particle and is deactivated at the end;
			// every other child is a visual particle that is stopped and waited on before
			// destruction.
			var renderMask = particle.GetComponent<RenderMask>();
			if(renderMask) {
				this.maskParticles.Add(particle);
			} else {
				this.visualParticles.Add(particle);
			}
		}

		var trailRenderers = this.attachPoint.getComponentsInChildren<TrailRenderer>(true);
		foreach(var trailRenderer in trailRenderers) {
			this.trailRenderers.Add(trailRenderer);
		}
	}

	private void deactivateMask() {
		foreach(var particle in this.maskParticles) {
			particle.gameObject.SetActive(false);
		}

		this.backgroundRoot.gameObject.SetActive(false);
	}

	private IEnumerator reinitTrailEndOfFrame(float _time) {
		yield return new WaitForSeconds(0.05f);
		reinitTrail(_time);
	}
	private void reinitTrail(float _time) {
		var trails = this.attachPoint.getComponentsInChildren<TrailRenderer>(true);
		foreach(var trail in trails) {
			trail.time = _time;
		}
	}

	private void reinitParticleSystem() {
		foreach(var mask in this.maskParticles) {
			this.reinitParticle(mask);
		}
		foreach(var particle in this.visualParticles) {
			this.reinitParticle(particle);
		}
	}

	private void reinitParticle(ParticleSystem _particle) {
		// Clear, Stop and Play run with children included, so each system restarts empty from its
		// beginning.
		_particle.Clear(true);
		_particle.Stop(true);
		_particle.Play(true);
	}

	private bool isVisualParticleVisible() {
		foreach(var particle in this.visualParticles) {
			if(particle.gameObject.activeSelf && particle.IsAlive()) {
				return true;
			}
		}
		return false;
	}
	private void stopVisualParticle() {
		foreach(var particle in this.visualParticles) {
			particle.Stop();
		}
	}

	protected override void Update() {
		base.dummy_Update();
		if(!Application.isPlaying) {
			return;
		}

		if(this.doAutoDestroy) {
			// Destruction happens on the frame after the check below finds no live visual
			// particle.
			this.destroy();
			return;
		}
		this.elapsedTime += Time.deltaTime;
		// Past the end, the time is held at duration, so the cursor stays at 1 while the remaining
		// particles die out; the stop and deactivate calls repeat on each such frame.
		if(this.elapsedTime > this.getDuration()) {
			this.elapsedTime = this.getDuration();
			this.stopVisualParticle();
			this.deactivateMask();
			if(!this.isVisualParticleVisible()) {
				this.doAutoDestroy = true;
			}
		}
		this.updatePositionAndColor(this.elapsedTime / this.getDuration());
	}

	private void updatePositionAndColor(float _cursor) {
		// cursorProgression maps normalized time to the attach point's distance cursor, which is
		// then clamped to the range 0 to 1.
		this.attachPoint.distanceCursor = Mathf.Clamp01(this.cursorProgression.Evaluate(_cursor));
		this.attachPoint.forceUpdatePivot();

		if(this.backgroundPropertyBlock == null) {
			this.backgroundPropertyBlock = new SwingMaterialPropertyBlock(this.backgroundRenderer);
		}
		var fadeToWhiteProgression = 0f;
		if(_cursor >= fadeToWhiteStartFactor) {
			// The colour stays black until fadeToWhiteStartFactor and then ramps linearly: with
			// 0.5, a cursor of 0.75 gives mid grey and a cursor of 1 gives white.
			fadeToWhiteProgression = (_cursor - fadeToWhiteStartFactor) / (1f - fadeToWhiteStartFactor);
		}
		this.backgroundPropertyBlock.SetColor("_Color", Color.Lerp(Color.black, Color.white, fadeToWhiteProgression));
		this.backgroundRenderer.SetPropertyBlock(this.backgroundPropertyBlock.block);

		if(Manager.camera) {
			var rootPos = this.backgroundRoot.transform.position;
			var camPos = Manager.camera.position;
			// The background follows the camera in x and y but keeps its own depth.
			camPos.z = rootPos.z;
			this.backgroundRoot.transform.position = camPos;
			this.backgroundRoot.transform.localScale = new Vector3(1000, 1000, 1);
		}
	}

	public override float getDuration() {
		return this.duration;
	}
}
}
