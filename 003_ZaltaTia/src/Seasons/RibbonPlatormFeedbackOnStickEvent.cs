/*
 * On a StickEvent plays the feedback, through feedbackPlayer when set or else Manager.feedback on
 * this transform, and can bounce the listed transforms along this object's up axis over a curve.
 */
using ZaltaTia;
using UnityEngine;
using System;
using Swing;
using System.Collections.Generic;
using System.Collections;

namespace ZaltaTia.Seasons {
public abstract class RibbonPlatormFeedbackOnStickEvent : BaseMonoBehaviour, IEventListener<StickEvent> {
	void IEventListener<StickEvent>.onEvent(StickEvent _data) {
		if(this.feedbackPlayer) {
			this.feedbackPlayer.play(this.feedback);
		} else {
			Manager.feedback.play(this.feedback, Vector3.zero, this, this.transform);
		}

		if(this.useBounce) {
			this.triggerBounce();
		}
	}

	public FeedbackController feedback;
	public FeedbackPlayer feedbackPlayer;
	public bool useBounce;

	[DependsOn("useBounce", DependsOnAttribute.Mode.disableIfFalse)]
	public Bounce bounce;

	private Coroutine bounceCoroutine;
	private void triggerBounce() {
		// A new stick restarts the bounce from zero instead of running two coroutines on the same
		// transforms.
		if(this.bounceCoroutine != null) {
			this.StopCoroutine(this.bounceCoroutine);
			this.bounceCoroutine = null;
		}
		this.bounceCoroutine = this.StartCoroutine(this.doBounce());
	}
	private IEnumerator doBounce() {
		float t = 0;
		bool forceFinish = false;
		var up = (Vector2)this.transform.up;
		while(true) {
			t += Time.deltaTime;

			if(t >= this.bounce.duration) {
				forceFinish = true;
			}

			var normalized = Mathf.Clamp01(t / this.bounce.duration);
			var eval = this.bounce.curve.Evaluate(normalized);
			var resultPos = eval * this.bounce.amplitude;
			var resultScale = eval * this.bounce.scaleAmplitude;

			foreach(var tr in this.bounce.transforms) {
				tr.localPosition = tr.localPosition.xy(up * resultPos);
				// Scale is one plus up times the value, per component: up (0, 1) and a value of
				// 0.2 give (1, 1.2), stretching y only.
				tr.localScale = tr.localScale.xy(Vector2.one + up * resultScale);
			}

			yield return Wait.forNextFrame;
			// The frame at normalized 1 is applied and shown before leaving; afterwards xy
			// position and scale return to zero and one.
			if(forceFinish) {
				break;
			}
		}
		foreach(var tr in this.bounce.transforms) {
			tr.localPosition = tr.localPosition.xy(Vector2.zero);
			tr.localScale = tr.localScale.xy(Vector2.one);
		}
	}

	[Serializable]
	public struct Bounce {
		public float duration;
		public float amplitude;
		public float scaleAmplitude;
		public AnimationCurve curve;
		public Transform[] transforms;
	}
}
}
