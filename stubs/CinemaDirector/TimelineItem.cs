// Stand-in for the CinemaDirector cutscene sequencer: timeline items and the global and actor actions the game derives from; no editor previews.
using System;
using UnityEngine;

namespace CinemaDirector
{
	public enum CutsceneItemGenre
	{
		GlobalItem,
		ActorItem,
		TrackItem,
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class CutsceneItemAttribute : Attribute
	{
		public string Category { get; private set; }
		public string Label { get; private set; }
		public CutsceneItemGenre[] Genres { get; private set; }

		public CutsceneItemAttribute(string category, string label, params CutsceneItemGenre[] genres)
		{
			Category = category;
			Label = label;
			Genres = genres;
		}
	}

	/// <summary>An item of a cutscene's timeline, played by the Cutscene found among its parents.</summary>
	public abstract class TimelineItem : MonoBehaviour
	{
		[SerializeField]
		protected float firetime;

		private enum RunState
		{
			Waiting,
			Running,
			Done,
		}

		private RunState runState;

		public float Firetime
		{
			get { return firetime; }
			set { firetime = value; }
		}

		public virtual float EndTime { get { return firetime; } }

		public Cutscene Cutscene { get { return GetComponentInParent<Cutscene>(); } }

		public virtual void SetDefaults()
		{
		}

		internal bool isRunning { get { return runState == RunState.Running; } }

		internal void reset()
		{
			runState = RunState.Waiting;
		}

		/// <summary>Triggers the item when _time has reached its Firetime; true when it triggered in this call.</summary>
		internal bool triggerIfReached(float _time)
		{
			if (runState != RunState.Waiting || _time < firetime)
			{
				return false;
			}
			runState = RunState.Running;
			trigger();
			return true;
		}

		/// <summary>A running item ends once _time has reached its EndTime, and is updated before.</summary>
		internal void runTo(float _time, float _deltaTime)
		{
			if (runState != RunState.Running)
			{
				return;
			}
			if (_time >= EndTime)
			{
				end();
			}
			else
			{
				updateTime(_time - firetime, _deltaTime);
			}
		}

		internal void rewindTo(float _time)
		{
			if (runState == RunState.Done && _time < EndTime)
			{
				runState = RunState.Running;
				reverseEnd();
			}
			if (runState == RunState.Running && _time < firetime)
			{
				runState = RunState.Waiting;
				reverseTrigger();
			}
			else if (runState == RunState.Running)
			{
				setTime(_time - firetime, 0f);
			}
		}

		internal void end()
		{
			runState = RunState.Done;
			endItem();
		}

		protected abstract void trigger();
		protected abstract void updateTime(float _time, float _deltaTime);
		protected abstract void setTime(float _time, float _deltaTime);
		protected abstract void endItem();
		protected abstract void reverseTrigger();
		protected abstract void reverseEnd();
		public abstract void Stop();
	}

	/// <summary>An item that lasts Duration seconds from its Firetime.</summary>
	public abstract class TimelineAction : TimelineItem
	{
		[SerializeField]
		protected float duration;

		public float Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		public override float EndTime { get { return firetime + duration; } }

		public override void SetDefaults()
		{
			duration = 1f;
		}
	}

	public abstract class CinemaGlobalAction : TimelineAction
	{
		public virtual void Trigger()
		{
		}

		public virtual void UpdateTime(float time, float deltaTime)
		{
		}

		public virtual void SetTime(float time, float deltaTime)
		{
		}

		public virtual void End()
		{
		}

		public virtual void ReverseTrigger()
		{
		}

		public virtual void ReverseEnd()
		{
		}

		public override void Stop()
		{
		}

		protected override void trigger() { Trigger(); }
		protected override void updateTime(float _time, float _deltaTime) { UpdateTime(_time, _deltaTime); }
		protected override void setTime(float _time, float _deltaTime) { SetTime(_time, _deltaTime); }
		protected override void endItem() { End(); }
		protected override void reverseTrigger() { ReverseTrigger(); }
		protected override void reverseEnd() { ReverseEnd(); }
	}

	/// <summary>Holds the actor that the actor items below it act on.</summary>
	public class ActorTrackGroup : MonoBehaviour
	{
		public Transform Actor;
	}

	/// <summary>An action on the actor of the ActorTrackGroup among its parents (no actor: null).</summary>
	public abstract class CinemaActorAction : TimelineAction
	{
		private GameObject actor
		{
			get
			{
				ActorTrackGroup group = GetComponentInParent<ActorTrackGroup>();
				return group != null && group.Actor != null ? group.Actor.gameObject : null;
			}
		}

		public virtual void Trigger(GameObject actor)
		{
		}

		public virtual void UpdateTime(GameObject actor, float time, float deltaTime)
		{
		}

		public virtual void SetTime(GameObject actor, float time, float deltaTime)
		{
		}

		public virtual void End(GameObject actor)
		{
		}

		public virtual void Stop(GameObject actor)
		{
		}

		public virtual void ReverseTrigger(GameObject actor)
		{
		}

		public virtual void ReverseEnd(GameObject actor)
		{
		}

		public override void Stop() { Stop(actor); }

		protected override void trigger() { Trigger(actor); }
		protected override void updateTime(float _time, float _deltaTime) { UpdateTime(actor, _time, _deltaTime); }
		protected override void setTime(float _time, float _deltaTime) { SetTime(actor, _time, _deltaTime); }
		protected override void endItem() { End(actor); }
		protected override void reverseTrigger() { ReverseTrigger(actor); }
		protected override void reverseEnd() { ReverseEnd(actor); }
	}
}
