/*
 * An exit portal that opens when an attractable object enters its trigger and closes when it
 * leaves. Each frame, Update checks whether that object is within attractDist of the attraction
 * center, and if so asks it to be attracted. When attraction completes, the portal plays its eat
 * animation and, three seconds later, starts the rise-to-surface sequence, only on the first
 * completion.
 */
using System.Collections;

using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class SpiritExitPortal : BaseMonoBehaviour, IEventListener<TriggerData>, IAttractor
	{
		private static class AnimParam
		{
			public static readonly int eat = Animator.StringToHash("eat");
			public static readonly int open = Animator.StringToHash("open");
			public static readonly int close = Animator.StringToHash("close");
			public static readonly int attract = Animator.StringToHash("attract");
		}

		public Animator animator;

		public Transform attractionCenter;
		public float attractDist = 2.5f;

		private IAttractable attractable;

		private bool isAttracting;

		private bool attractionComplete;

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			// Activators without an IAttractable component are ignored for both entry and exit.
			var atble = _data.activator.GetComponent<IAttractable>();

			if (atble == null)
				return;

			switch (_data.state)
			{
				case TriggerData.State.Enter:
					animator.SetTrigger(AnimParam.open);
					attractable = atble;
					break;

				case TriggerData.State.Exit:
					animator.SetTrigger(AnimParam.close);
					attractable = null;
					break;
			}
		}
		
		protected override void Update()
		{
			base.Update();
			if (attractable != null && !isAttracting)
			{
				// Compares squared distances. With attractDist 2.5, the object must be closer than
				// 6.25 squared units. The cast needs the attractable to be a BaseMonoBehaviour.
				var dist = Vector2Ext.sqrDistance(
					((BaseMonoBehaviour)attractable).transform.position,
					attractionCenter.position
				);

				if (dist < this.attractDist * this.attractDist)
				{
					// The reference is dropped whether or not attract accepts, so a refused object
					// is not retried until it enters the trigger again.
					this.isAttracting = attractable.attract(this);
					attractable = null;
				}
			}
		}

		void IAttractor.attractionBegin(IAttractable _attractable)
		{
			animator.SetTrigger(AnimParam.attract);
		}

		void IAttractor.attractionComplete(IAttractable _attractable)
		{
			// Guards against repeated completion, so the eat animation and the rise sequence start
			// at most once per portal.
			if(attractionComplete)
				return;
			attractionComplete = true;
			animator.SetTrigger(AnimParam.eat);
			StartCoroutine(riseToSurfaceSequenceAfterEatAnim());
		}

		IEnumerator riseToSurfaceSequenceAfterEatAnim()
		{
			yield return Wait.forSeconds(3);
			Manager.gameplay.spiritOpening.riseToSurfaceSequence();
		}

		void IAttractor.attractionCancelled(IAttractable _attractable)
		{
		}

		Transform IAttractor.attractionTransform()
		{
			return attractionCenter;
		}
	}
}
