// Stand-in for the Flux sequencer: events with a frame range acting on their owner, and the attributes and tweens the game uses; no editor, previews or curves.
using System;
using UnityEngine;

namespace Flux
{
	[AttributeUsage(AttributeTargets.Class)]
	public class FEventAttribute : Attribute
	{
		public string menu;

		public FEventAttribute(string menu)
		{
			this.menu = menu;
		}
	}

	/// <summary>Holds the object that the events below it act on.</summary>
	public class FTimeline : MonoBehaviour
	{
		public Transform Owner;
	}

	/// <summary>
	/// Lasts from StartFrame to EndFrame of its sequence. Owner is the Owner of the FTimeline among its parents, or
	/// its own transform without one.
	/// </summary>
	public class FEvent : MonoBehaviour
	{
		[SerializeField]
		private int startFrame;
		[SerializeField]
		private int endFrame = 1;

		private enum RunState
		{
			Waiting,
			Running,
			Finished,
		}

		private RunState runState;
		private FSequence sequence;

		public int StartFrame { get { return startFrame; } set { startFrame = value; } }

		private int frameRate { get { return sequence != null ? sequence.FrameRate : 60; } }
		public float StartTime { get { return (float)startFrame / frameRate; } }
		public float EndTime { get { return (float)endFrame / frameRate; } }
		public float LengthTime { get { return EndTime - StartTime; } }

		public Transform Owner
		{
			get
			{
				FTimeline timeline = GetComponentInParent<FTimeline>();
				return timeline != null && timeline.Owner != null ? timeline.Owner : transform;
			}
		}

		protected virtual void OnInit()
		{
		}

		protected virtual void OnTrigger(float timeSinceTrigger)
		{
		}

		protected virtual void OnUpdateEvent(float timeSinceTrigger)
		{
		}

		protected virtual void OnFinish()
		{
		}

		protected virtual void OnStop()
		{
		}

		internal void init(FSequence _sequence)
		{
			sequence = _sequence;
			runState = RunState.Waiting;
			OnInit();
		}

		internal void moveForward(float _time)
		{
			if (runState == RunState.Waiting && _time >= StartTime)
			{
				runState = RunState.Running;
				OnTrigger(_time - StartTime);
			}
			if (runState == RunState.Running)
			{
				OnUpdateEvent(Mathf.Min(_time, EndTime) - StartTime);
				if (_time >= EndTime)
				{
					runState = RunState.Finished;
					OnFinish();
				}
			}
		}

		internal void moveBackward(float _time)
		{
			if (runState == RunState.Finished && _time < EndTime)
			{
				runState = RunState.Running;
			}
			if (runState != RunState.Running)
			{
				return;
			}
			if (_time < StartTime)
			{
				stop();
			}
			else
			{
				OnUpdateEvent(_time - StartTime);
			}
		}

		internal void stop()
		{
			if (runState != RunState.Waiting)
			{
				runState = RunState.Waiting;
				OnStop();
			}
		}
	}

	[Serializable]
	public class FTweenColor
	{
		public Color from;
		public Color to;

		public FTweenColor(Color _from, Color _to)
		{
			from = _from;
			to = _to;
		}

		public Color GetValue(float t)
		{
			return Color.Lerp(from, to, t);
		}
	}
}
