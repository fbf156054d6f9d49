/*
 * A ring shown around the season orbs. `init` stores the sorting transform. `show` plays the
 * appear trigger and ring trail feedback and points every child `RenderObject` at that transform;
 * `hide` plays disappear and stops the trail.
 */
using ZaltaTia;
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class SeasonsOrbRing : BaseMonoBehaviour
	{
		public static int appearHash = Animator.StringToHash("appear");
		public static int disappearHash = Animator.StringToHash("disappear");
		public static int selectedHash = Animator.StringToHash("selected");

		public FeedbackPlayer feedbackPlayer;
		public Animator animator;

		private Transform sortingTransform;

		public void init(Transform _sortingTransform)
		{
			sortingTransform = _sortingTransform;
		}

		public void show()
		{
			animator.SetTrigger(appearHash);
			feedbackPlayer.play(Feedback.bank.seasonOrbSelector.trailRing);

			// The list is reused and cleared after use, so repeated shows don't allocate a new
			// list. `init` should run first or the transform assigned is null.
			GetComponentsInChildren<RenderObject>(renderObjects);
			foreach (var r in renderObjects)
			{
				r.sortingTransform = sortingTransform;
			}
			renderObjects.Clear();
		}

		public void hide()
		{
			animator.SetTrigger(disappearHash);
			feedbackPlayer.stop(Feedback.bank.seasonOrbSelector.trailRing);
		}

		private List<RenderObject> renderObjects = new List<RenderObject>();
	}
}
