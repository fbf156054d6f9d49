/*
 * Moves a light front along a ribbon from high distances toward zero, clearing corruption as it
 * goes. corruptionDistance is the front's position; it reaches the renderer through requestRebuild
 * and listeners through onCorruptionDistanceChanged. Each run goes from one attached LianaItem to
 * the nearest item below it, then waits until that item calls repulseCorruption again. Past the
 * last item the liana is Done, and it either sends a PropagationEvent to link.nextInSequence or
 * retracts. tryInit runs once, and saved state can skip straight to Done.
 */
using System;
using System.Collections;
using Swing.Geometry;
using UnityEngine;
using UnityEngine.UI;

namespace ZaltaTia.Seasons
{
	using Ribbon = Swing.Geometry.Ribbon;

	public abstract class Liana : BaseMonoBehaviour, IEventListener<PropagationEvent>
	{
		public QuestProgressEvaluator skipToPropagated;

		[Flatten(false)]
		public PropagationLink link;

		[DependsOn("retractAfterPropagation")]
		public float retractSpeed = 5;
		public float propagationSpeed = 1;
		public float propagationTransitionLenght = 1;
		public float corruptBrightness = 5;
		public float uncorruptBrightness = 20;

		public Action<float> onCorruptionDistanceChanged;

		public enum PropagationState
		{
			Waiting,
			Propagating,
			Done
		}

		//	propagation state
		private PropagationState propagationState;
		public float corruptionDistance { get; private set; }

		public bool propagationBaseToTip;

		/// <summary>
		/// One segment of a run: current falls from distanceFrom to distanceTo, and itemTo becomes
		/// ready on arrival; a null itemTo means the run passes the last item.
		/// </summary>
		private struct PropagateData
		{
			public float distanceFrom;
			public float distanceTo;
			public float current;
			public LianaItem itemFrom;
			public LianaItem itemTo;
		}
		private PropagateData propagateData;
		public bool retractAfterPropagation;

		[DependsOn("retractAfterPropagation")]
		public GameObject retractedMessageRoot;
		
		public bool startActivated;

		private Ribbon ribbon { get { return lianaRenderer.ribbon; } }
		public BaseRibbonRenderer lianaRenderer;

		[Header("internal")]
		public FeedbackPlayer feedbackPlayer;

		public MaterialModifier.MaterialPropertyBlockProvider propertyBlockProvider;

		public RectTransform movingEmiterRect;

		private void initCorruptionDistance()
		{
			corruptionDistance = lianaRenderer.ribbon.totalLength;
		}

		public void repulseCorruptionFromBegining()
		{
			repulseCorruption(ribbon.totalLength);
		}

		/// <summary>
		/// Clears everything at once: every child item goes instantly to Uncorrupted and the front
		/// is set to 0; the call does nothing once Done.
		/// </summary>
		public void repulseCorruptionInstant()
		{
			if(propagationState == PropagationState.Done) return;
			propagationState = PropagationState.Done;
			LianaItem[] items = GetComponentsInChildren<LianaItem>();
			foreach(LianaItem li in items)
			{
				li.goToState(LianaItem.State.Uncorrupted, true);
			}
			corruptionDistance = 0;
			if(onCorruptionDistanceChanged != null) onCorruptionDistanceChanged(corruptionDistance);
			propertyBlockProvider.requestRebuild();
		}

		public bool repulseInitiated { get; private set; }
		/// <summary>
		/// repulseInitiated is set even when the guard returns, so later PropagationEvents are
		/// ignored either way. Example with total 10 and items at 3 and 7: from 10 no item sits at
		/// 10, so the run goes from 10 to 7; from 7 it goes to 3; from 3 no lower item exists, so
		/// it ends at -1.1 times propagationTransitionLenght and finishes Done.
		/// </summary>
		public void repulseCorruption(float _from)
		{
			repulseInitiated = true;
			//	non re-pulse-able
			if(propagationState != PropagationState.Waiting) return;
			feedbackPlayer.play(Feedback.bank.liana.lightPropagation);
			float total = ribbon.totalLength;
			//	find last item arrived at the _from point
			propagateData = new PropagateData();
			propagateData.itemFrom = getItemAt(_from);
			propagateData.itemTo = getPreviousItem(_from);
			propagateData.distanceFrom = 
				(propagateData.itemFrom && propagateData.itemFrom.attachPoint)
				? propagateData.itemFrom.attachPoint.attachDistance
				: total;
			propagateData.distanceTo = 
				(propagateData.itemTo && propagateData.itemTo.attachPoint)
				? propagateData.itemTo.attachPoint.attachDistance
				: -1.1f * propagationTransitionLenght;	//	-1 so that any extra numeric error will have vanished

			// archiveInitState only writes the target's saved state, so a save taken mid-run
			// already has it ready; its live state changes when the run arrives.
			if(propagateData.itemTo)
			{
				propagateData.itemTo.archiveInitState = LianaItem.State.ReadyToRepulseCorruption;
			}
			else
			{
				//	maybe we can look at the last item of the last
				Liana lastStalkedLiana = link.nextInSequence ? link.nextInSequence.GetComponent<Liana>() : null;
				// With no lower item here, the next lianas in sequence are searched for one with
				// an item below its full length, and that item's saved state is marked ready.
				while(lastStalkedLiana)
				{
					LianaItem previousItem = lastStalkedLiana.getPreviousItem(lastStalkedLiana.ribbon.totalLength);
					if(previousItem != null)
					{
						previousItem.archiveInitState = LianaItem.State.ReadyToRepulseCorruption;
						break;
					}
					//	continue
					lastStalkedLiana = lastStalkedLiana.link.nextInSequence ? lastStalkedLiana.link.nextInSequence.GetComponent<Liana>() : null;
				}
			}

			propagateData.current = propagateData.distanceFrom;
			propagationState = PropagationState.Propagating;
		}

		/// <summary>
		/// Restores the front from saved state without animation. If the item nearest below the
		/// full length was saved as anything but Uncorrupted, the front waits at that item.
		/// Otherwise, or when _force is set, the liana is Done with the front below zero, and the
		/// unforced check moves on to the next liana.
		/// </summary>
		public void repulseCorruptionInstantInit(bool _force = false)
		{
			LianaItem previousItem = _force ? null : getPreviousItem(ribbon.totalLength);
			LianaItem.State previousItemArchiveInitState = (previousItem != null) ? previousItem.archiveInitState : LianaItem.State.Corrupted;

			if(previousItem != null && previousItemArchiveInitState != LianaItem.State.Uncorrupted)
			{
				repulseInitiated = true;
				propagationState = PropagationState.Waiting;
				corruptionDistance = previousItem.attachPoint.attachDistance;
				propertyBlockProvider.requestRebuild();
			}
			else
			{
				repulseInitiated = true;
				propagationState = PropagationState.Done;
				corruptionDistance = -1.1f * propagationTransitionLenght;
				propertyBlockProvider.requestRebuild();
			}

			//	if corruption is already reached the end, and there's a stalked liana, we continue the search there
			if(propagationState == PropagationState.Done && link.nextInSequence)
			{
				Liana nextStalkedLiana = link.nextInSequence.GetComponent<Liana>();
				if(nextStalkedLiana)
				{
					//	continue
					nextStalkedLiana.repulseCorruptionInstantInit();
				}
			}
		}

		/// <summary>
		/// Returns the first child item within 0.1 of _dist (squared difference under 0.01), or
		/// null.
		/// </summary>
		private LianaItem getItemAt(float _dist)
		{
			LianaItem[] items = GetComponentsInChildren<LianaItem>();
			foreach(LianaItem i in items)
			{
				float delta = _dist - i.attachPoint.attachDistance;
				if(delta * delta < 0.01f)
				{
					return i;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the child item closest below _dist, or null if none is lower. Items within 0.1
		/// of _dist are skipped, so the item a run starts from is never picked as its target.
		/// </summary>
		private LianaItem getPreviousItem(float _dist)
		{
			LianaItem[] items = GetComponentsInChildren<LianaItem>();
			float minDelta = float.MaxValue;
			LianaItem ret = null;
			foreach(LianaItem i in items)
			{
				float delta = _dist - i.attachPoint.attachDistance;
				if(delta > 0 && delta < minDelta && Mathf.Pow(delta, 2) > 0.01f)	//	0.1f of tolerance in the distance (because we use the squeared value
				{
					ret = i;
					minDelta = delta;
				}
			}
			return ret;
		}

		protected override void Start()
		{
			dummy_Start();
			tryInit();
		}

		bool initDone;

		/// <summary>
		/// Runs once, from Start or from the first PropagationEvent, whichever comes first. If the
		/// InstantPropagate event reaches this liana's handler, initDone is already true, so
		/// tryInit does not repeat.
		/// </summary>
		private void tryInit()
		{
			if(initDone) return;
			initDone = true;

			link.start(this);
			initCorruptionDistance();

			if(startActivated || skipToPropagated.matchesCurrentSaveStrict)
			{
				GameObjectExtensionsEvent.sendEvent(gameObject, new PropagationEvent {type = PropagationEvent.Type.InstantPropagate});
			}
			propertyBlockProvider.requestRebuild();
		}

		protected override void Update()
		{
			dummy_Update();
			updatePropagation();
		}

		/// <summary>
		/// Only Propagating does work. At speed 1 the segment from 10 to 7 takes 3 seconds; on
		/// arrival current is clamped to distanceTo and the state drops to Waiting for the next
		/// repulseCorruption.
		/// </summary>
		private void updatePropagation()
		{
			var ps = propagationState;
			switch (ps)
			{
				case PropagationState.Propagating:
					propagateData.current -= Time.deltaTime * propagationSpeed;
					if(propagateData.current <= propagateData.distanceTo)
					{
						feedbackPlayer.stop(Feedback.bank.liana.lightPropagation);
						propagateData.current = propagateData.distanceTo;
						propagationState = PropagationState.Waiting;
						if(propagateData.itemTo)
						{
							propagateData.itemTo.goToState(LianaItem.State.ReadyToRepulseCorruption);
						}
						else
						{
							propagationState = PropagationState.Done;
							if(link.nextInSequence)
							{
								GameObjectExtensionsEvent.sendEvent(link.nextInSequence, new PropagationEvent{sender = this});
							}
							else if(retractAfterPropagation)
							{
								StartCoroutine(retract());
							}
						}
					}
					//	move back the emitter
					corruptionDistance = propagateData.current;
					if(onCorruptionDistanceChanged != null) onCorruptionDistanceChanged(corruptionDistance);
					propertyBlockProvider.requestRebuild();
					movingEmiterRect.localPosition = ribbon.getPosAtDistance(corruptionDistance);
					break;
			}
		}

		/// <summary>
		/// Shrinks ribbon.lengthCursor from its current value to 0 along a smoothed curve over
		/// totalLength / retractSpeed seconds, for example 10 / 5 = 2 seconds. goal is clamped to 0
		/// so the cursor ends exactly at 0, then RetractEvent goes to retractedMessageRoot if one
		/// is set.
		/// </summary>
		private IEnumerator retract()
		{
			float total = ribbon.totalLength;
			float timer = total / retractSpeed;
			float goal = timer;
			bool done = false;
		
			float ori = ribbon.lengthCursor;

			if(feedbackPlayer)
			{
				feedbackPlayer.play(Feedback.bank.liana.retract);
			}

			while(!done)
			{
				goal -= Time.deltaTime;
				if(goal < 0)
				{
					goal = 0;
					done = true;
				}
				
				float p = 1 - goal / timer;
				float t = MathfExt.smooth(p);

				ribbon.lengthCursor = Mathf.Lerp(ori, 0, t);

				yield return null;
			}

			if(feedbackPlayer)
			{
				feedbackPlayer.stop(Feedback.bank.liana.retract);
			}

			//	done event
			if(retractedMessageRoot)
				GameObjectExtensionsEvent.sendEvent(retractedMessageRoot, new RetractEvent{sender = this});
			yield break;
		}
		
		/// <summary>
		/// Initializing first means an event that arrives before Start still finds the corruption
		/// distance set; once any repulse has begun, events are ignored.
		/// </summary>
		void IEventListener<PropagationEvent>.onEvent(PropagationEvent _data)
		{
			tryInit();
			if(repulseInitiated) return;

			switch(_data.type)
			{
				case PropagationEvent.Type.InstantPropagate:
					repulseCorruptionInstant();
					// Instant propagation collapses the ribbon without the retract animation.
					if(retractAfterPropagation) ribbon.lengthCursor = 0;
					break;
				case PropagationEvent.Type.StartPropagate:
					repulseCorruptionFromBegining();
					break;
			}
		}
	}
}
