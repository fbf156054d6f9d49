/*
 * Animates a bound bear: a propagation event sent from its own object removes a liana, and the
 * third counted removal starts the final music. From Start, a self-rescheduling Invoke triggers a
 * struggle with a random blend value at random intervals.
 */
using ZaltaTia;
using UnityEngine;
using System;
using Swing;


namespace ZaltaTia.Seasons {
public abstract class Bear : BaseMonoBehaviour, IEventListener<PropagationEvent> {
	/// <summary>
	/// Events bubbling up from child link objects carry their own sender, so only an event whose
	/// sender sits on this object counts as a removal.
	/// </summary>
	void IEventListener<PropagationEvent>.onEvent(PropagationEvent _data) {
		//do not forward events from child links
		if(_data.sender.gameObject != this.gameObject) {
			return;
		}
		removeLiana();
	}

	public bool doFinalCameraTransition = true;	

	public Animator animator;

	[Tooltip("Will struggle at repeated intervals, between min and max seconds")]
	public float struggleIntervalMin = 5f;
	[Tooltip("Will struggle at repeated intervals, between min and max seconds")]
	public float struggleIntervalMax = 10f;

	public AudioSource finalMusic;

	public bool startWithOneLianaRemaining;

	public static readonly int removeLianaHash = Animator.StringToHash("remove liana");
	public static readonly int struggleHash = Animator.StringToHash("struggle");
	public static readonly int randomHash = Animator.StringToHash("random");
	public static readonly int oneLianaRemainsHash = Animator.StringToHash("one liana remains");

	private int lianaRemovedCount;

	private void removeLiana() {
		this.animator.SetTrigger(Bear.removeLianaHash);

		if(Manager.camera) {
			// lianaRemovedCount only advances while Manager.camera is set; at 2, after two counted
			// removals or startWithOneLianaRemaining, this removal plays the music, looping only
			// when doFinalCameraTransition is on.
			if(this.finalMusic && this.lianaRemovedCount == 2) {
				this.finalMusic.loop = this.doFinalCameraTransition;
				this.finalMusic.Play();
			}
			this.lianaRemovedCount++;
		}
	}

	protected override void Start() {
		base.dummy_Start();
		if(this.startWithOneLianaRemaining) {
			this.animator.SetTrigger(Bear.oneLianaRemainsHash);
			this.lianaRemovedCount = 2;
		}
		this.planNextStruggle();
	}
	private void planNextStruggle() {
		this.Invoke("struggle", UnityEngine.Random.Range(this.struggleIntervalMin, this.struggleIntervalMax));
	}
	private void struggle() {
		this.animator.SetFloat(Bear.randomHash, UnityEngine.Random.value);
		this.animator.SetTrigger(Bear.struggleHash);
		this.planNextStruggle();
	}
}
}
